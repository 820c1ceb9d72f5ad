/*
 * Installs and uninstalls a packaged desktop client for the current user, reporting progress
 * through a callback that takes a message and a fraction from 0 to 1. Kur checks the target folder
 * and closes running launcher processes. It then fetches JSON package metadata, downloads the zip
 * with resume and retries, checks its SHA-256 and extracts it with path and disk-space checks.
 * After that it places the launcher and an uninstaller copy, makes shortcuts and writes an
 * uninstall entry under HKCU; Kaldir undoes the launcher, shortcut and registry parts. ZiptenKur
 * stores the extracted size in a static field that Kur reads afterwards for EstimatedSize.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AlchemyKurulum
{
    static class Islem
    {
        /// <summary>
        /// Used only by Kaldir, which passes a null target and flag 0x4
        /// (MOVEFILE_DELAY_UNTIL_REBOOT) to schedule a file for deletion at the next reboot.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool MoveFileEx(string eski, string yeni, int bayrak);

        /// <summary>
        /// Package metadata from the JSON: Sha256 is held lowercase to match DosyaSha256 output,
        /// Boyut is the expected archive length in bytes, and Acik is only added to the free-space
        /// estimate before downloading.
        /// </summary>
        sealed class PaketBilgi
        {
            public string Adres;
            public string Sha256;
            public long Boyut;
            public long Acik;
        }

        /// <summary>
        /// Makes up to four attempts at the metadata request, then parses and validates it; any
        /// failure surfaces as an exception with a user-facing message.
        /// </summary>
        static PaketBilgi PaketBilgisiAl(Action<string, double> durum)
        {
            durum("İstemci paketi bilgisi alınıyor...", 0.06);
            // ORs TLS 1.2 into the enabled protocols without dropping the others; failure to set
            // it is ignored.
            try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; } catch { }
            string json = null;
            // Backoff grows linearly: failures 1, 2 and 3 sleep 1500, 3000 and 4500 ms, and the
            // fourth failure throws.
            for (int deneme = 1; json == null; deneme++)
            {
                try
                {
                    using (var istemci = new WebClient())
                    {
                        istemci.Encoding = Encoding.UTF8;
                        istemci.Headers[HttpRequestHeader.UserAgent] = "AlchemyKurulum/1.9";
                        // The tick-count query string makes each request URL unique, so an
                        // intermediate cache cannot serve stale metadata.
                        json = istemci.DownloadString(Sabit.PaketBilgiAdresi + "?t=" + DateTime.UtcNow.Ticks);
                    }
                }
                catch (Exception hata)
                {
                    if (deneme >= 4) throw new IOException("İstemci paketi bilgisi alınamadı (" + hata.Message + "). İnternet bağlantını kontrol edip kurulumu yeniden başlat.");
                    Thread.Sleep(1500 * deneme);
                }
            }
            var servis = new System.Web.Script.Serialization.JavaScriptSerializer();
            var veri = servis.Deserialize<System.Collections.Generic.Dictionary<string, object>>(json);
            var paket = new PaketBilgi();
            // Missing keys fall back to empty or zero, so the check below rejects a missing url,
            // hash or size, while a missing acik just becomes 0.
            paket.Adres = veri.ContainsKey("url") ? Convert.ToString(veri["url"]) : "";
            paket.Sha256 = veri.ContainsKey("sha256") ? Convert.ToString(veri["sha256"]).ToLowerInvariant() : "";
            paket.Boyut = veri.ContainsKey("boyut") ? Convert.ToInt64(veri["boyut"]) : 0;
            paket.Acik = veri.ContainsKey("acik") ? Convert.ToInt64(veri["acik"]) : 0;
            if (paket.Adres.Length == 0 || paket.Sha256.Length != 64 || paket.Boyut <= 0)
                throw new InvalidDataException("İstemci paketi bilgisi bozuk.");
            return paket;
        }

        /// <summary>
        /// Streams the file through SHA-256 with a 1 MiB buffer and returns 64 lowercase hex
        /// characters, the same form as PaketBilgi.Sha256.
        /// </summary>
        static string DosyaSha256(string yol, Action<string, double> durum)
        {
            durum("İndirilen paket doğrulanıyor...", 0.59);
            using (var sha = System.Security.Cryptography.SHA256.Create())
            using (var akis = new FileStream(yol, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 20))
            {
                var hex = new StringBuilder(64);
                foreach (byte b in sha.ComputeHash(akis)) hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }

        /// <summary>
        /// Returns the path of a verified archive in the target folder, reusing a finished copy,
        /// resuming a partial ".part" file, or downloading from scratch.
        /// </summary>
        static string PaketiIndir(PaketBilgi p, string hedef, Action<string, double> durum)
        {
            // The name carries the first 12 hex characters of the hash, so a package with a
            // different hash gets a different file and its partial download is not resumed.
            string hedefDosya = Path.Combine(hedef, ".alchemy-paket-" + p.Sha256.Substring(0, 12) + ".zip");
            string gecici = hedefDosya + ".part";
            // Deletes leftover archives of other packages but keeps this package's final and
            // partial files so they can be reused or resumed.
            foreach (string artik in Directory.GetFiles(hedef, ".alchemy-paket-*"))
                if (!artik.Equals(hedefDosya, StringComparison.OrdinalIgnoreCase) && !artik.Equals(gecici, StringComparison.OrdinalIgnoreCase))
                    try { File.Delete(artik); } catch { }

            if (File.Exists(hedefDosya))
            {
                // A complete file is reused only if both its length and hash match; otherwise it
                // is deleted and downloaded again.
                if (new FileInfo(hedefDosya).Length == p.Boyut && DosyaSha256(hedefDosya, durum) == p.Sha256)
                    return hedefDosya;
                File.Delete(hedefDosya);
            }

            long alinan = File.Exists(gecici) ? new FileInfo(gecici).Length : 0;
            // A partial file longer than the package cannot belong to it, so it is discarded and
            // the download starts at zero.
            if (alinan > p.Boyut) { File.Delete(gecici); alinan = 0; }
            var surucu = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(hedef)));
            // Needs the remaining bytes plus Acik plus 128 MiB headroom; for example Boyut 2 GiB
            // with 0.5 GiB on disk and Acik 5 GiB gives 6.625 GiB, shown as "6.6 GB".
            long gereken = (p.Boyut - alinan) + p.Acik + 1024L * 1024 * 1024 / 8;
            if (surucu.AvailableFreeSpace < gereken)
                throw new IOException("Seçilen diskte yeterli boş alan yok. İndirme ve kurulum için en az " + (gereken / 1073741824.0).ToString("0.0") + " GB boş alan gerekli.");

            int ardisikHata = 0;
            var ilerleme = Stopwatch.StartNew();
            var hizOlcum = Stopwatch.StartNew();
            long hizBaz = alinan;
            double hiz = 0;
            // Raised for the whole download loop and cleared in finally, even when the download
            // throws.
            Indiriyor = true;
            try
            {
                while (alinan < p.Boyut)
                {
                    try
                    {
                        var istek = (HttpWebRequest)WebRequest.Create(p.Adres);
                        istek.UserAgent = "AlchemyKurulum/1.9";
                        istek.Timeout = 30000;
                        istek.ReadWriteTimeout = 60000;
                        // Asks the server to send only the bytes after those already on disk.
                        if (alinan > 0) istek.AddRange(alinan);
                        using (var cevap = (HttpWebResponse)istek.GetResponse())
                        using (var akis = cevap.GetResponseStream())
                        using (var dosya = new FileStream(gecici, alinan > 0 && cevap.StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None, 1 << 20))
                        {
                            // If the server ignored the range and answered 200, the file was
                            // opened with Create above, so the counter restarts at zero to match
                            // the truncated file.
                            if (!(alinan > 0 && cevap.StatusCode == HttpStatusCode.PartialContent)) alinan = 0;
                            var tampon = new byte[1 << 18];
                            int okunan;
                            while ((okunan = akis.Read(tampon, 0, tampon.Length)) > 0)
                            {
                                dosya.Write(tampon, 0, okunan);
                                alinan += okunan;
                                // Reports progress at most every 250 ms; the speed is recomputed
                                // only after more than a second has passed, from the bytes
                                // received since the last measurement.
                                if (ilerleme.ElapsedMilliseconds > 250)
                                {
                                    ilerleme.Restart();
                                    if (hizOlcum.ElapsedMilliseconds > 1000)
                                    {
                                        hiz = (alinan - hizBaz) / hizOlcum.Elapsed.TotalSeconds;
                                        hizBaz = alinan;
                                        hizOlcum.Restart();
                                    }
                                    // Download fills the 0.08–0.58 band, so half the package
                                    // reports 0.08 + 0.25 = 0.33.
                                    durum("İstemci indiriliyor... " + (alinan >> 20) + " / " + (p.Boyut >> 20) + " MB" + (hiz > 0 ? "  ·  " + (hiz / 1048576.0).ToString("0.0") + " MB/sn" : ""), 0.08 + 0.50 * alinan / p.Boyut);
                                }
                            }
                        }
                        // A stream that ends short counts as a failure, so the catch below retries
                        // from the current file length.
                        if (alinan < p.Boyut) throw new IOException("bağlantı erken kapandı");
                        ardisikHata = 0;
                    }
                    catch (Exception hata)
                    {
                        ardisikHata++;
                        // The counter resets after each successful pass, so only the ninth failure
                        // in a row aborts; the partial file stays on disk for a later run.
                        if (ardisikHata > 8) throw new IOException("İstemci indirilemedi (" + hata.Message + "). Kurulumu yeniden başlatırsan kaldığı yerden devam eder.");
                        durum("Bağlantı koptu, yeniden deneniyor (" + ardisikHata + "/8)...", 0.08 + 0.50 * Math.Min(alinan, p.Boyut) / p.Boyut);
                        // Waits 2, 4, 6 … 14 s, then stays at 15 s.
                        Thread.Sleep(Math.Min(15000, 2000 * ardisikHata));
                        // Re-reads the offset from the file on disk because the stream has been
                        // closed and the file length is what the next range request must continue
                        // from.
                        alinan = File.Exists(gecici) ? new FileInfo(gecici).Length : 0;
                        if (alinan > p.Boyut) { File.Delete(gecici); alinan = 0; }
                    }
                }
            }
            finally { Indiriyor = false; }

            // A hash mismatch deletes the partial file so the next run starts fresh instead of
            // resuming corrupt data.
            if (DosyaSha256(gecici, durum) != p.Sha256)
            {
                try { File.Delete(gecici); } catch { }
                throw new InvalidDataException("İndirilen istemci paketi bozuk çıktı. Kurulumu yeniden başlat.");
            }
            // The final name is given only after the hash has matched.
            File.Move(gecici, hedefDosya);
            return hedefDosya;
        }

        /// <summary>
        /// Copies the running executable into the install folder under the uninstaller name; when
        /// it already runs from that path the copy is skipped, since copying a file onto itself
        /// would fail.
        /// </summary>
        static void KaldiriciYap(string hedef)
        {
            string kaynak = Application.ExecutablePath;
            string hedefExe = Path.Combine(hedef, Sabit.Kaldirici);
            if (string.Equals(Path.GetFullPath(kaynak), Path.GetFullPath(hedefExe), StringComparison.OrdinalIgnoreCase)) return;
            File.Copy(kaynak, hedefExe, true);
        }

        /// <summary>
        /// Set by ZiptenKur and read by Kur for EstimatedSize, so it is meaningful only after an
        /// extraction has finished.
        /// </summary>
        static long kurulumClientBoyutu;
        /// <summary>
        /// Volatile, so a reader on another thread sees the latest value without locking.
        /// </summary>
        public static volatile bool Indiriyor;

        /// <summary>
        /// Extraction fills the 0.60–0.90 band. The archive is deleted only after extraction
        /// returns; if extraction throws, it stays and is reused on the next run.
        /// </summary>
        static long IstemciyiKur(string hedef, Action<string, double> durum)
        {
            var paket = PaketBilgisiAl(durum);
            string arsiv = PaketiIndir(paket, hedef, durum);
            long boyut;
            using (var akis = new FileStream(arsiv, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 20))
                boyut = ZiptenKur(akis, hedef, durum, 0.60, 0.90);
            try { File.Delete(arsiv); } catch { }
            return boyut;
        }

        /// <summary>
        /// Two passes over the entries. The first checks every path and sums the disk space needed;
        /// the second extracts and reports progress between bas and son by bytes written against
        /// the total uncompressed size.
        /// </summary>
        static long ZiptenKur(Stream paket, string hedef, Action<string, double> durum, double bas, double son)
        {
            long toplam = 0, yazilan = 0, sonBildirilen = 0;
            var sw = Stopwatch.StartNew();
            using (var arsiv = new ZipArchive(paket, ZipArchiveMode.Read, leaveOpen: true))
            {
                foreach (var kayit in arsiv.Entries) toplam += kayit.Length;
                if (toplam == 0) throw new InvalidDataException("İstemci paketi boş.");
                // The trailing separator stops a sibling such as "C:\Gamex" from passing the
                // prefix check for root "C:\Game".
                string kokKlasor = Path.GetFullPath(hedef).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Starts with 128 MiB headroom and adds only the growth of each file over any
                // existing copy, so a 300 MB entry replacing a 200 MB file adds 100 MB.
                long gereken = 1024L * 1024 * 1024 / 8;
                foreach (var bilgi in arsiv.Entries)
                {
                    // Entries with an empty Name are directories and need no space.
                    if (bilgi.Name.Length == 0) continue;
                    string goreliYol = bilgi.FullName.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
                    string olasiHedef = Path.GetFullPath(Path.Combine(kokKlasor, goreliYol));
                    // Rejects entries such as "..\x" whose resolved path leaves the install
                    // folder; nothing has been written yet when the first pass throws.
                    if (!olasiHedef.StartsWith(kokKlasor, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("İstemci paketinde geçersiz dosya yolu var.");
                    long eski = File.Exists(olasiHedef) ? new FileInfo(olasiHedef).Length : 0;
                    if (bilgi.Length > eski) gereken += bilgi.Length - eski;
                }
                var surucu = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(hedef)));
                if (surucu.AvailableFreeSpace < gereken)
                    throw new IOException("Seçilen diskte yeterli boş alan yok. İstemci için en az " + (gereken / 1073741824.0).ToString("0.0") + " GB boş alan gerekli.");
                foreach (var kayit in arsiv.Entries)
                {
                    string goreliYol = kayit.FullName.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
                    if (string.IsNullOrWhiteSpace(goreliYol)) continue;
                    string olasiHedef = Path.GetFullPath(Path.Combine(kokKlasor, goreliYol));
                    if (!olasiHedef.StartsWith(kokKlasor, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("İstemci paketinde geçersiz dosya yolu var.");
                    // Directory entries are created and skipped; files get their parent folders
                    // created first.
                    if (kayit.Name.Length == 0)
                    {
                        Directory.CreateDirectory(olasiHedef);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(olasiHedef));
                    using (var girdi = kayit.Open())
                    using (var dosya = new FileStream(olasiHedef, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        byte[] tampon = new byte[1 << 17];
                        long dosyaBoyut = 0;
                        int okunan;
                        while ((okunan = girdi.Read(tampon, 0, tampon.Length)) > 0)
                        {
                            dosya.Write(tampon, 0, okunan);
                            dosyaBoyut += okunan;
                            // Reports after each 16 MiB written or after 250 ms; with bas 0.60 and
                            // son 0.90, half the total reports 0.75.
                            if ((yazilan + dosyaBoyut) - sonBildirilen >= (16L << 20) || sw.ElapsedMilliseconds > 250)
                            {
                                sonBildirilen = yazilan + dosyaBoyut;
                                sw.Restart();
                                double oran = bas + (son - bas) * Math.Min(1.0, (double)sonBildirilen / toplam);
                                durum("İstemci kuruluyor... " + (sonBildirilen / 1073741824.0).ToString("0.0") + " / " + (toplam / 1073741824.0).ToString("0.0") + " GB", oran);
                            }
                        }
                    }
                    // Adds the declared length rather than the bytes read, so the running total
                    // stays aligned with toplam.
                    yazilan += kayit.Length;
                }
                kurulumClientBoyutu = toplam;
                return toplam;
            }
        }

        /// <summary>
        /// Throws with a user-facing message for an empty path, a path containing a space, a drive
        /// root, or a path under the steamapps\common folder.
        /// </summary>
        public static void KurulumYolunuDogrula(string klasor)
        {
            if (string.IsNullOrWhiteSpace(klasor)) throw new InvalidOperationException("Kurulum klasörü seçilmedi.");
            klasor = Path.GetFullPath(klasor);
            if (klasor.IndexOf(' ') >= 0)
                throw new InvalidOperationException("İstemci yolu boşluk içeremez. Örneğin C:\\AlchemyClient gibi bir klasör seç.");
            string normal = klasor.TrimEnd('\\');
            // "D:\" trims to "D:", the same as its trimmed root, so a drive root is refused.
            if (string.Equals(normal, Path.GetPathRoot(klasor).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Sürücü köküne kurulum yapılamaz. Bir alt klasör seç.");
            if (klasor.IndexOf("\\steamapps\\common\\", StringComparison.OrdinalIgnoreCase) >= 0)
                throw new InvalidOperationException("Alchemy istemcisini Steam klasörünün üzerine kurma. Ayrı bir klasör, örneğin C:\\AlchemyClient seç.");
        }

        /// <summary>
        /// True if any process named "hl" has its main module inside the folder; a process whose
        /// module cannot be read is skipped and counts as not running.
        /// </summary>
        static bool OyunAcik(string klasor)
        {
            string kok = Path.GetFullPath(klasor).TrimEnd('\\') + "\\";
            foreach (var p in Process.GetProcessesByName("hl"))
            {
                try { if (p.MainModule.FileName.StartsWith(kok, StringComparison.OrdinalIgnoreCase)) return true; }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Asks each process with that name to close its main window, kills it after 3 s, and waits
        /// up to 3 s more; errors are ignored.
        /// </summary>
        static void LauncherKapat(string klasor)
        {
            foreach (var p in Process.GetProcessesByName("AlchemyLauncher"))
            {
                try
                {
                    p.CloseMainWindow();
                    if (!p.WaitForExit(3000)) p.Kill();
                    p.WaitForExit(3000);
                }
                catch { }
            }
        }

        /// <summary>
        /// Creates the shortcut's folder, sets target, working folder, icon and description, then
        /// writes the shortcut file; the COM object is released even if saving fails.
        /// </summary>
        static void KisayolYap(string lnk, string hedef, string klasor)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(lnk));
            var kisayol = (IShellLinkW)new KabukBaglantisi();
            try
            {
                kisayol.SetPath(hedef);
                kisayol.SetWorkingDirectory(klasor);
                kisayol.SetIconLocation(hedef, 0);
                kisayol.SetDescription(Sabit.Ad);
                ((IPersistFile)kisayol).Save(lnk, false);
            }
            finally { Marshal.ReleaseComObject(kisayol); }
        }

        /// <summary>
        /// Returns the shortcut's target path, or an empty string on any failure, which makes the
        /// target comparison in Kaldir fail and leaves that shortcut in place.
        /// </summary>
        static string KisayolHedefi(string lnk)
        {
            try
            {
                var kisayol = (IShellLinkW)new KabukBaglantisi();
                try
                {
                    ((IPersistFile)kisayol).Load(lnk, 0);
                    var hedef = new StringBuilder(520);
                    kisayol.GetPath(hedef, hedef.Capacity, IntPtr.Zero, 0);
                    return hedef.ToString();
                }
                finally { Marshal.ReleaseComObject(kisayol); }
            }
            catch { return ""; }
        }

        /// <summary>
        /// Returns null when the registry key is missing, the value is not a string, or reading
        /// fails.
        /// </summary>
        public static string KuruluKlasor()
        {
            try
            {
                using (var anahtar = Registry.CurrentUser.OpenSubKey(Sabit.Kayit))
                    return anahtar == null ? null : anahtar.GetValue("InstallLocation") as string;
            }
            catch { return null; }
        }

        /// <summary>
        /// The uninstall entry is written last, so a failure in any earlier step leaves no entry
        /// behind.
        /// </summary>
        public static void Kur(string klasor, bool masaustu, bool baslat, Action<string, double> durum)
        {
            klasor = Path.GetFullPath(klasor);
            KurulumYolunuDogrula(klasor);
            durum("Hazırlanıyor...", 0.05);
            LauncherKapat(klasor);
            // A running game inside the folder aborts the install before any files are written.
            if (OyunAcik(klasor)) throw new InvalidOperationException("Kuruluma devam etmeden önce CS oyununu kapat.");
            Directory.CreateDirectory(klasor);
            durum("Alchemy istemcisi kuruluyor...", 0.08);
            IstemciyiKur(klasor, durum);
            durum("Launcher yükleniyor...", 0.91);
            string launcher = Path.Combine(klasor, Sabit.Exe);
            LauncherIndir.Indir(launcher, durum);
            KaldiriciYap(klasor);
            string kaldir = Path.Combine(klasor, Sabit.Kaldirici);
            durum("Kısayollar oluşturuluyor...", 0.94);
            if (masaustu) KisayolYap(Sabit.MasaustuKisayolu, launcher, klasor);
            if (baslat) KisayolYap(Sabit.BaslatKisayolu, launcher, klasor);
            durum("Kaydediliyor...", 0.97);
            using (var anahtar = Registry.CurrentUser.CreateSubKey(Sabit.Kayit))
            {
                anahtar.SetValue("DisplayName", Sabit.Ad);
                anahtar.SetValue("DisplayVersion", Sabit.Surum);
                anahtar.SetValue("Publisher", "Alchemy");
                anahtar.SetValue("DisplayIcon", launcher + ",0");
                anahtar.SetValue("InstallLocation", klasor);
                anahtar.SetValue("UninstallString", "\"" + kaldir + "\"");
                anahtar.SetValue("QuietUninstallString", "\"" + kaldir + "\" /sessiz");
                anahtar.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                // EstimatedSize is in KiB as a DWORD: 3 GiB of client plus launcher and
                // uninstaller gives about 3 145 728 plus a few hundred.
                anahtar.SetValue("EstimatedSize", (int)((kurulumClientBoyutu + new FileInfo(launcher).Length + new FileInfo(kaldir).Length) / 1024), RegistryValueKind.DWord);
                anahtar.SetValue("NoModify", 1, RegistryValueKind.DWord);
                anahtar.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }
            durum("Kurulum tamamlandı.", 1.0);
        }

        /// <summary>
        /// Falls back to the executable's own folder when no install location is registered.
        /// </summary>
        public static void Kaldir(bool ayarlariSil, Action<string, double> durum)
        {
            string klasor = KuruluKlasor() ?? Application.StartupPath;
            klasor = Path.GetFullPath(klasor);
            string launcher = Path.Combine(klasor, Sabit.Exe);
            durum("Launcher kapatılıyor...", 0.10);
            LauncherKapat(klasor);
            durum("Dosyalar siliniyor...", 0.40);
            // Also removes the ".yeni" file next to the launcher; missing files are ignored.
            foreach (string ad in new[] { Sabit.Exe, Sabit.Exe + ".yeni" })
                try { File.Delete(Path.Combine(klasor, ad)); } catch { }
            durum("Kısayollar kaldırılıyor...", 0.60);
            // Deletes a shortcut only if it points to this folder's launcher, so shortcuts to
            // another install survive.
            foreach (string kisayol in new[] { Sabit.MasaustuKisayolu, Sabit.BaslatKisayolu })
                if (File.Exists(kisayol) && string.Equals(KisayolHedefi(kisayol), launcher, StringComparison.OrdinalIgnoreCase))
                    try { File.Delete(kisayol); } catch { }
            durum("Kayıt siliniyor...", 0.80);
            try { Registry.CurrentUser.DeleteSubKeyTree(Sabit.Kayit); } catch { }
            if (ayarlariSil)
                try { Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AlchemyLauncher"), true); } catch { }
            string kendi = Path.Combine(klasor, Sabit.Kaldirici);
            // When the uninstaller exists in the folder, its deletion is scheduled for reboot and
            // the folder is left in place.
            if (File.Exists(kendi))
            {
                try { MoveFileEx(kendi, null, 0x4); } catch { }
            }
            else
            {
                // Non-recursive delete, so it succeeds only if the folder is already empty.
                try { Directory.Delete(klasor); } catch { }
            }
            durum("Alchemy Launcher kaldırıldı.", 1.0);
        }
    }
}
