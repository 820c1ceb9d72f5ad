using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace AlchemyKurulum.Testler
{
    /// <summary>
    /// What the tests share: the download server stand-in on a free port for the whole run, serving
    /// a small client package and the launcher stand-in; temp folders; the built program run under
    /// mono with a HOME of its own; and xdotool for the windows (under Xvfb).
    /// </summary>
    internal static class Ortam
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(Ortam).Assembly.Location);
        public static readonly string Kurulum = Path.Combine(Bin, "AlchemyKurulum.exe");
        public static readonly string Launcher = Path.Combine(Bin, "AlchemyLauncher.exe");
        public static readonly string[] IstemciDosyalari = { "cstrike/liblist.gam", "cstrike/config.cfg" };
        private static readonly string calisma = Path.Combine(Path.GetTempPath(), "alchemy-test-" + Guid.NewGuid().ToString("N"));
        public static readonly string SunucuKlasoru = Path.Combine(calisma, "sunucu");
        public static readonly string Arsiv = Path.Combine(SunucuKlasoru, "istemci.zip");
        public static readonly string Adres;
        private static readonly Process sunucu;

        static Ortam()
        {
            Directory.CreateDirectory(SunucuKlasoru);
            PaketYaz(Arsiv, IstemciDosyalari);
            File.Copy(Launcher, Path.Combine(SunucuKlasoru, "AlchemyLauncher.exe"));
            int port = BosPort();
            Adres = "http://127.0.0.1:" + port + "/";
            sunucu = Process.Start(new ProcessStartInfo("mono", Arguman(Path.Combine(Bin, "Sunucu.exe"), SunucuKlasoru, port.ToString()))
                { UseShellExecute = false, RedirectStandardOutput = true });
            ManualResetEvent hazir = new ManualResetEvent(false);
            sunucu.OutputDataReceived += delegate { hazir.Set(); };
            sunucu.BeginOutputReadLine();
            if (!hazir.WaitOne(30000)) throw new TimeoutException("sunucu başlamadı");
            EventHandler kapat = delegate
            {
                try { sunucu.Kill(); } catch { }
                try { Directory.Delete(calisma, true); } catch { }
            };
            AppDomain.CurrentDomain.DomainUnload += kapat;
            AppDomain.CurrentDomain.ProcessExit += kapat;
        }

        public static int BosPort()
        {
            TcpListener bos = new TcpListener(System.Net.IPAddress.Loopback, 0);
            bos.Start();
            int port = ((System.Net.IPEndPoint)bos.LocalEndpoint).Port;
            bos.Stop();
            return port;
        }

        public static void PaketYaz(string yol, params string[] girdiler)
        {
            using (ZipArchive zip = ZipFile.Open(yol, ZipArchiveMode.Create))
                foreach (string ad in girdiler)
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry(ad).Open())) w.Write("içerik: " + ad);
        }

        public static string YeniKlasor(string ad)
        {
            string k = Path.Combine(calisma, ad + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(k);
            return k;
        }

        /// <summary>A folder holding the launcher of an earlier install (the stand-in).</summary>
        public static string LauncherliKlasor()
        {
            string k = YeniKlasor("hedef");
            File.Copy(Launcher, Path.Combine(k, "AlchemyLauncher.exe"));
            return k;
        }

        private static string Arguman(params string[] parcalar)
        {
            return string.Join(" ", parcalar.Select(p => "\"" + p + "\""));
        }

        public static Process Baslat(string exe, string ev, params string[] arguman)
        {
            ProcessStartInfo bilgi = new ProcessStartInfo("mono", Arguman(new[] { exe }.Concat(arguman).ToArray())) { UseShellExecute = false };
            bilgi.EnvironmentVariables["HOME"] = ev;
            bilgi.EnvironmentVariables["ALCHEMY_KOK"] = Adres;
            return Process.Start(bilgi);
        }

        /// <summary>Runs the program to its end and gives its exit code.</summary>
        public static int Calistir(string exe, string ev, params string[] arguman)
        {
            using (Process p = Baslat(exe, ev, arguman))
            {
                if (!p.WaitForExit(180000)) { p.Kill(); throw new TimeoutException(exe + " bitmedi"); }
                return p.ExitCode;
            }
        }

        public static string Komut(string ad, params string[] arguman)
        {
            ProcessStartInfo bilgi = new ProcessStartInfo(ad, Arguman(arguman)) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(bilgi))
            {
                string cikti = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return cikti;
            }
        }

        /// <summary>
        /// Waits for a window whose title matches the pattern; null when none comes. Mono writes
        /// WM_NAME, which xdotool matches, as UTF-8 bytes in a Latin-1 property, so patterns keep to
        /// ASCII.
        /// </summary>
        public static string Pencere(string desen, int ms = 60000)
        {
            for (Stopwatch sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(250))
            {
                string id = Komut("xdotool", "search", "--onlyvisible", "--name", desen);
                if (id.Length > 0) return id.Split('\n')[0];
            }
            return null;
        }

        public static void Tikla(string pencere, int x, int y)
        {
            Komut("xdotool", "mousemove", "--window", pencere, x.ToString(), y.ToString(), "click", "1");
            Thread.Sleep(300);
        }

        /// <summary>The process running the given exe, found through /proc; 0 when none.</summary>
        public static int Surec(string exe, int ms)
        {
            for (Stopwatch sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(250))
                foreach (string d in Directory.GetDirectories("/proc"))
                {
                    int pid;
                    try
                    {
                        if (int.TryParse(Path.GetFileName(d), out pid) && File.ReadAllText(d + "/cmdline").Split('\0').Contains(exe))
                            return pid;
                    }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
            return 0;
        }

        /// <summary>
        /// A value of the Uninstall key as Mono keeps it under $HOME/.mono/registry; null when the
        /// key or value is missing.
        /// </summary>
        public static string Kayit(string ev, string ad)
        {
            string dosya = KayitDosyasi(ev);
            if (!File.Exists(dosya)) return null;
            return XDocument.Load(dosya).Root.Elements("value").Where(v => (string)v.Attribute("name") == ad).Select(v => v.Value).FirstOrDefault();
        }

        /// <summary>The file in which Mono keeps the Uninstall key's values.</summary>
        public static string KayitDosyasi(string ev)
        {
            return Path.Combine(ev, ".mono/registry/CurrentUser", Sabit.Kayit.Replace('\\', '/').ToLowerInvariant(), "values.xml");
        }

        public static string Masaustu(string ev) { return Path.Combine(ev, "Desktop", Sabit.Kisayol); }
        public static string BaslatMenusu(string ev) { return Path.Combine(ev, ".config/Microsoft/Windows/Start Menu/Programs", Sabit.Kisayol); }

        /// <summary>Calls one of Islem's own private members.</summary>
        public static object Islem(string ad, params object[] arguman)
        {
            try { return typeof(Islem).GetMethod(ad, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguman); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static readonly Action<string, double> Sus = delegate { };
    }
}
