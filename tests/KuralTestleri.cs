/*
 * Checks the installer's rules directly on Islem: its private static members are called by name
 * through Ortam.Islem, and its non-public PaketBilgi type is built by reflection. The tests cover
 * the install-folder checks, resuming a download from a part file whose bytes do not belong to the
 * package, refusing a package description with a short hash, and refusing an archive with an entry
 * that leads out of the target folder. The download test uses Ortam's shared server, while the
 * short-hash test points ALCHEMY_KOK at a one-request listener of its own.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace AlchemyKurulum.Testler
{
    /// <summary>The rules that the install rests on, through Islem's own members.</summary>
    public class KuralTestleri
    {
        [Fact]
        public void KurulumKlasoruKurallari()
        {
            // Each bad path must throw InvalidOperationException with its own message part: blank
            // after trimming, a path containing a space, the root, and a Windows-style path under
            // a game library's common folder.
            Assert.Contains("seçilmedi", Assert.Throws<InvalidOperationException>(() => Islem.KurulumYolunuDogrula(" ")).Message);
            Assert.Contains("boşluk", Assert.Throws<InvalidOperationException>(() => Islem.KurulumYolunuDogrula("/tmp/Alchemy Client")).Message);
            Assert.Contains("köküne", Assert.Throws<InvalidOperationException>(() => Islem.KurulumYolunuDogrula("/")).Message);
            Assert.Contains("Steam", Assert.Throws<InvalidOperationException>(() => Islem.KurulumYolunuDogrula("/oyunlar\\steamapps\\common\\Half-Life")).Message);
            // Passes by not throwing, as long as the temp path itself contains no space.
            Islem.KurulumYolunuDogrula(Path.Combine(Path.GetTempPath(), "AlchemyClient"));
        }

        /// <summary>A package description as PaketBilgisiAl makes it, for the server's archive.</summary>
        private static object Paket(string adres, string sha256, long boyut)
        {
            // GetField without binding flags finds only public instance fields, so Adres, Sha256
            // and Boyut are public on the nested type, and every other field keeps its default.
            object p = Activator.CreateInstance(typeof(Islem).GetNestedType("PaketBilgi", System.Reflection.BindingFlags.NonPublic));
            p.GetType().GetField("Adres").SetValue(p, adres);
            p.GetType().GetField("Sha256").SetValue(p, sha256);
            p.GetType().GetField("Boyut").SetValue(p, boyut);
            return p;
        }

        [Fact]
        public void YabanciParcaKaldigiYerdenSurerVeOzetTutmayincaSilinir()
        {
            string klasor = Ortam.YeniKlasor("parca");
            string sha = (string)Ortam.Islem("DosyaSha256", Ortam.Arsiv, Ortam.Sus);
            long boyut = new FileInfo(Ortam.Arsiv).Length;
            // Names the part file the download is expected to resume from: the prefix, the first
            // 12 hex characters of the archive's SHA-256, then ".zip.part".
            string parca = Path.Combine(klasor, ".alchemy-paket-" + sha.Substring(0, 12) + ".zip.part");
            // Zero bytes make up half the archive, e.g. 150 bytes for a 300-byte archive, so the
            // resumed file's hash cannot match.
            File.WriteAllBytes(parca, new byte[boyut / 2]);
            // Only a Range request keeps the foreign first half, and so fails the hash check.
            Exception e = Assert.Throws<InvalidDataException>(() => Ortam.Islem("PaketiIndir", Paket(Ortam.Adres + "istemci.zip", sha, boyut), klasor, Ortam.Sus));
            Assert.Contains("bozuk çıktı", e.Message);
            // The failed part file must be deleted, not left behind for the next try.
            Assert.Empty(Directory.GetFiles(klasor));
        }

        [Fact]
        public void OzetiKisaPaketBilgisiReddedilir()
        {
            HttpListener dinleyici = new HttpListener();
            string adres = "http://127.0.0.1:" + Ortam.BosPort() + "/";
            dinleyici.Prefixes.Add(adres);
            dinleyici.Start();
            new Thread(delegate ()
            {
                try
                {
                    HttpListenerContext b = dinleyici.GetContext();
                    // The sha256 value has 40 characters instead of the 64 a SHA-256 hex digest
                    // has, while the other fields look valid.
                    byte[] govde = Encoding.UTF8.GetBytes("{\"url\":\"" + adres + "istemci.zip\",\"sha256\":\"" + new string('a', 40) + "\",\"boyut\":10,\"acik\":10}");
                    b.Response.OutputStream.Write(govde, 0, govde.Length);
                    b.Response.Close();
                }
                catch (HttpListenerException) { }
            }) { IsBackground = true }.Start();
            try
            {
                // Sabit.Kok is read once, here in the test process by this test alone.
                Environment.SetEnvironmentVariable("ALCHEMY_KOK", adres);
                Assert.Equal("İstemci paketi bilgisi bozuk.", Assert.Throws<InvalidDataException>(() => Ortam.Islem("PaketBilgisiAl", Ortam.Sus)).Message);
            }
            finally { dinleyici.Close(); }
        }

        [Fact]
        public void PaketDisinaCikanGirdiHicbirSeyYazilmadanReddedilir()
        {
            string ust = Ortam.YeniKlasor("zip"), klasor = Path.Combine(ust, "AlchemyClient"), arsiv = Path.Combine(ust, "kotu.zip");
            Directory.CreateDirectory(klasor);
            Ortam.PaketYaz(arsiv, "a.txt", "../x");
            using (FileStream fs = File.OpenRead(arsiv))
                Assert.Contains("geçersiz dosya yolu", Assert.Throws<InvalidDataException>(() => Ortam.Islem("ZiptenKur", fs, klasor, Ortam.Sus, 0.6, 0.9)).Message);
            // The entry a.txt comes before ../x, yet nothing at all is written, so every entry
            // name is checked before any extraction starts.
            Assert.Empty(Directory.GetFileSystemEntries(klasor));
            Assert.False(File.Exists(Path.Combine(ust, "x")));
        }
    }
}
