/*
 * Gathers the installer's fixed settings and a routine that fetches the launcher executable. The
 * settings are a download root, an uninstall registry path, install and shortcut locations, and
 * colours. Indir reads a JSON descriptor giving a version number, an MD5 hash and a base64
 * signature. If the installed exe already matches all three, it keeps that exe; otherwise it
 * downloads to a side file, checks it and copies it over the exe. Failed attempts are retried up
 * to four times, then an existing usable exe is accepted or an error is thrown.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;

namespace AlchemyKurulum
{
    /// <summary>
    /// Shared constants and derived paths; the path properties are recomputed on each read.
    /// </summary>
    internal static class Sabit
    {
        public const string Ad = "Alchemy Launcher";
        public const string Surum = "1.9";
        /// <summary>
        /// Read once when the type initialises; file names are appended directly, so an override
        /// must end with a slash.
        /// </summary>
        public static readonly string Kok = Environment.GetEnvironmentVariable("ALCHEMY_KOK") ?? "https://launcher.example/indir/";
        public static string PaketBilgiAdresi { get { return Kok + "paket.json"; } }
        public const string Kayit = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\AlchemyLauncher";
        /// <summary>
        /// The folder sits at the root of the system drive, for example C:\AlchemyClient; where no
        /// system folder is known, as under Mono, at the root of the file system.
        /// </summary>
        public static string VarsayilanKlasor { get { return Path.Combine(Path.GetPathRoot(Environment.SystemDirectory.Length > 0 ? Environment.SystemDirectory : Path.GetFullPath("/")), "AlchemyClient"); } }
        public const string Exe = "AlchemyLauncher.exe";
        public const string Kaldirici = "Kaldir.exe";
        public const string Kisayol = "Alchemy Launcher.lnk";
        public static string MasaustuKisayolu { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Kisayol); } }
        /// <summary>
        /// Where the system gives no Start menu folder, as under Mono, the folder in which Windows
        /// keeps it for the user is used.
        /// </summary>
        public static string BaslatKisayolu
        {
            get
            {
                string k = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                if (k.Length == 0) k = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs");
                return Path.Combine(k, Kisayol);
            }
        }
        public static readonly Color Lacivert = Color.FromArgb(15, 25, 35);
        public static readonly Color Koyu = Color.FromArgb(11, 19, 27);
        public static readonly Color Kart = Color.FromArgb(31, 42, 54);
        public static readonly Color Yazi = Color.FromArgb(236, 232, 225);
        public static readonly Color Soluk = Color.FromArgb(139, 151, 143);
        public static readonly Color Kirmizi = Color.FromArgb(255, 70, 85);
    }

    /// <summary>
    /// Downloads and checks the launcher; each check relies on values from the same descriptor
    /// fetch.
    /// </summary>
    internal static class LauncherIndir
    {
        // İmza doğrulama açık anahtarı
        private const string AcikAnahtar = "<RSAKeyValue><Modulus>12SOOoXOHX3FPnKZvQpyjfyzJdNY//VzkW/7idBbUngvJMwQ86MQGtEF75BgawPVHt7ZSz2B59RoKyfekPHTd1GN69oL7Om7J03xcnjwBoUDyV0tH6g+LCf3PzXXCgzEbd087PINHi6hkpJqEx37lhxZcngPa/6U0LWb+3BKgPRBPY9JQQa0GkkTuD66l5w0ud2ma6o3eflkf+q4ZydQNSUujOkAJDoq2Ya6I1mjyjyxqDHpDpOLjrmaLgwjPMOoZ0AWFHPt6WYbF3fJTk1+4r1eH+G3IhGgp6QTJE6O9/V8uYhTPN0OMHEYhdETd5FpJdORzCi1/fd3i0nclCAUO4XX2dAf+iOlZWsDUi5QRQaKbM/yWg1O7fXsgFtFKj0byZodzHyMEhVgslbsUVFWP1q4YX2PK/7wbmkMMtAfVEq82GX+ZIxPqCHJquwA9N0tDCol3Xm7T6JtzoX0TVsNjlQWJ+L/9m/mdk4/YXMgi5na3L1f6FXaLcEbjeCIAk+l</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private static int Surum(string exe)
        {
            try { return FileVersionInfo.GetVersionInfo(exe).FileMinorPart; } catch { return 0; }
        }

        private static string Md5(string yol)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(yol))
            {
                StringBuilder sb = new StringBuilder(32);
                // Two lowercase hex digits per byte give 32 characters, matching the lowercased
                // descriptor value.
                foreach (byte b in md5.ComputeHash(fs)) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        // Dosyanın imzası gömülü açık anahtarla doğru mu (SHA-256 + RSA)
        private static bool ImzaDogru(string yol, string imzaB64)
        {
            // A missing signature counts as invalid, so a descriptor without one can never pass.
            if (string.IsNullOrEmpty(imzaB64)) return false;
            try
            {
                byte[] hash;
                using (SHA256 sha = SHA256.Create())
                using (FileStream fs = File.OpenRead(yol))
                    hash = sha.ComputeHash(fs);
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters(24)))
                {
                    // Keeps the imported public key from being stored in a key container after
                    // disposal.
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString(AcikAnahtar);
                    // The OID names SHA-256, matching the hash computed above. Bad base64 or an
                    // unreadable file throws, and the catch turns that into false.
                    return rsa.VerifyHash(hash, "2.16.840.1.101.3.4.2.1", Convert.FromBase64String(imzaB64));
                }
            }
            catch { return false; }
        }

        // Zaman aşımı olan WebClient
        private sealed class ZamanAsimliWebClient : WebClient
        {
            private readonly int ms;
            public ZamanAsimliWebClient(int ms) { this.ms = ms; }
            protected override WebRequest GetWebRequest(Uri adres)
            {
                WebRequest r = base.GetWebRequest(adres);
                // Timeout is applied only when a request object is produced.
                if (r != null) r.Timeout = ms;
                return r;
            }
        }

        // Launcher'ı indirip exe'nin yerine koyar; başarıda sürüm numarasını döndürür. İş parçacığından çağır.
        public static int Indir(string exe, Action<string, double> durum)
        {
            // Temporary file beside the target; the finally block removes it on every exit path,
            // including success.
            string gecici = exe + ".indir";
            Exception son = null;
            try
            {
                // OR-ing adds TLS 1.2 without disabling protocols already enabled; a failure here
                // is ignored.
                try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; } catch { }
                // Four attempts. Waits of 1.5 s, 3 s and 4.5 s follow the first three failures;
                // none follows the last.
                for (int deneme = 1; deneme <= 4; deneme++)
                {
                    try
                    {
                        durum("Launcher indiriliyor...", 0.92);
                        // önce sürüm bilgisini – launcher yoksa veya eskiyse indir
                        string bilgi;
                        using (ZamanAsimliWebClient wc = new ZamanAsimliWebClient(20000))
                        {
                            wc.Encoding = System.Text.Encoding.UTF8;
                            wc.Headers[HttpRequestHeader.UserAgent] = "AlchemyKurulum/1.9";
                            // The tick count makes each URL unique, so an intermediate cache
                            // cannot return an older descriptor.
                            bilgi = wc.DownloadString(Sabit.Kok + "launcher.json?t=" + DateTime.UtcNow.Ticks);
                        }
                        var sozluk = (new JavaScriptSerializer()).Deserialize<Dictionary<string, object>>(bilgi);
                        // A missing key or non-numeric value throws, which the catch below counts
                        // as a failed attempt.
                        int uzakSurum = Convert.ToInt32(sozluk["surum"]);
                        string md5 = Convert.ToString(sozluk["md5"]).Trim().ToLowerInvariant();
                        string imza = Convert.ToString(sozluk["imza"]);
                        // Kurulumda zaten hedef sürüm varsa ve dosya doğruysa tekrar indirme
                        if (File.Exists(exe) && Surum(exe) == uzakSurum && Md5(exe) == md5 && ImzaDogru(exe, imza))
                            return uzakSurum;
                        // Reached when the exe is absent or fails any of the version, MD5 or
                        // signature checks.
                        using (ZamanAsimliWebClient wc2 = new ZamanAsimliWebClient(60000))
                        {
                            wc2.Headers[HttpRequestHeader.UserAgent] = "AlchemyKurulum/1.9";
                            wc2.DownloadFile(Sabit.Kok + "AlchemyLauncher.exe?t=" + DateTime.UtcNow.Ticks, gecici);
                        }
                        // doğrula: MZ + boyut + md5 + IMZA + dogru sürüm
                        bool tamam = new FileInfo(gecici).Length > 100 * 1024;
                        // The first two bytes must be the MZ executable header; &= keeps the size
                        // result.
                        using (FileStream fs = File.OpenRead(gecici)) { tamam &= fs.ReadByte() == 'M' && fs.ReadByte() == 'Z'; }
                        // The length check rejects an empty or malformed descriptor hash.
                        // Short-circuiting runs the signature check only after the cheaper checks
                        // pass.
                        tamam = tamam && md5.Length == 32 && Md5(gecici) == md5 && ImzaDogru(gecici, imza) && Surum(gecici) == uzakSurum;
                        if (!tamam) throw new InvalidDataException("indirilen launcher doğrulanamadı");
                        // The existing launcher is overwritten only after every check has passed.
                        File.Copy(gecici, exe, true);
                        return uzakSurum;
                    }
                    catch (Exception e)
                    {
                        son = e;
                        // The wait grows with the attempt number: 1500 ms times the attempt.
                        if (deneme < 4) Thread.Sleep(1500 * deneme);
                    }
                }
                // indirme olmadıysa mevcut launcher varsa onunla devam et
                if (File.Exists(exe) && Surum(exe) > 0) return Surum(exe);
                // Carries the last attempt's message. It is thrown only when no prior launcher
                // with a nonzero minor version exists.
                throw new IOException("Launcher indirilemedi (" + (son != null ? son.Message : "bilinmeyen hata") + "). İnternet bağlantını kontrol edip kurulumu yeniden başlat.");
            }
            finally
            {
                // A delete failure is swallowed so it cannot replace the returned version or the
                // exception in flight.
                try { if (File.Exists(gecici)) File.Delete(gecici); } catch { }
            }
        }
    }
}
