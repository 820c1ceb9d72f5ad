using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace AlchemyKurulum.Testler
{
    /// <summary>The windows, under Xvfb; one at a time, since xdotool clicks on the screen.</summary>
    public class PencereTestleri
    {
        [Theory]
        [InlineData(new string[0], "^Alchemy Launcher Kurulum$")]
        [InlineData(new[] { "/kaldir" }, "^Alchemy Launcher Kald.*r$")]
        public void PencereKayitYokkenAcilirVeAcikKalir(string[] arguman, string desen)
        {
            using (Process p = Ortam.Baslat(Ortam.Kurulum, Ortam.YeniKlasor("ev"), arguman))
            {
                try
                {
                    Assert.NotNull(Ortam.Pencere(desen));
                    Assert.False(p.WaitForExit(1500));
                }
                finally { if (!p.HasExited) p.Kill(); }
            }
        }

        [Fact]
        public void KurDugmesiLauncherliKlasoreKurarVeLauncheriAcar()
        {
            string ev = Ortam.YeniKlasor("ev"), klasor = Ortam.LauncherliKlasor();
            // An earlier install recorded in Mono's registry store gives the window its folder.
            string kayit = Ortam.KayitDosyasi(ev);
            Directory.CreateDirectory(Path.GetDirectoryName(kayit));
            File.WriteAllText(kayit,
                "<values><value name=\"InstallLocation\" type=\"string\">" + klasor + "</value></values>");
            string launcher = Path.Combine(klasor, "AlchemyLauncher.exe");
            using (Process p = Ortam.Baslat(Ortam.Kurulum, ev))
            {
                int pid = 0;
                try
                {
                    string pencere = Ortam.Pencere("^Alchemy Launcher Kurulum$");
                    Thread.Sleep(1000);  // the options' click areas are set by the first paint
                    Ortam.Tikla(pencere, 40, 257);   // Masaüstüne kısayol koy
                    Ortam.Tikla(pencere, 40, 287);   // Başlat menüsüne ekle
                    Ortam.Tikla(pencere, 538, 337);  // KUR
                    Assert.NotNull(Ortam.Pencere("^Mevcut klas.*r$"));
                    Ortam.Tikla(Ortam.Pencere("^Yes$"), 10, 5);
                    // The launcher is started only once the window has reached KURULUM TAMAM.
                    pid = Ortam.Surec(launcher, 90000);
                    Assert.NotEqual(0, pid);
                    Assert.Equal(klasor, Ortam.Komut("readlink", "/proc/" + pid + "/cwd"));
                    Assert.False(p.HasExited);
                    Assert.Equal("\"" + Path.Combine(klasor, "Kaldir.exe") + "\"", Ortam.Kayit(ev, "UninstallString"));
                    Assert.True(File.Exists(Path.Combine(klasor, Ortam.IstemciDosyalari[0])));
                    Assert.False(File.Exists(Ortam.Masaustu(ev)));
                    Assert.False(File.Exists(Ortam.BaslatMenusu(ev)));
                }
                finally
                {
                    if (!p.HasExited) p.Kill();
                    if (pid != 0) Process.GetProcessById(pid).Kill();
                }
            }
        }
    }
}
