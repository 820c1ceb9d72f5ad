/*
 * Runs the built installer and uninstaller as separate mono processes, each with a fresh HOME,
 * then checks the files, the values in Mono's registry store and the shortcuts they leave.
 * Ortam.Calistir gives each run's exit code, and Ortam.Islem reads and writes .lnk files through
 * Islem's own private members. LauncherTestleri checks the /launcherdene switch on its own.
 */
using System.IO;
using Xunit;

namespace AlchemyKurulum.Testler
{
    /// <summary>
    /// Silent install and uninstall through the built program, against the download server
    /// stand-in. The stand-in launcher is always refused by the signature check, so an install
    /// completes only where a launcher of an earlier install is in the folder.
    /// </summary>
    public class KurulumTestleri
    {
        [Fact]
        public void SessizKurulumOncekiLauncherlaTamamlanir()
        {
            // The target folder already holds a launcher, which stands in for one left by an
            // earlier install.
            string ev = Ortam.YeniKlasor("ev"), klasor = Ortam.LauncherliKlasor();
            Assert.Equal(0, Ortam.Calistir(Ortam.Kurulum, ev, "/sessiz", "/kisayolsuz", "/hedef", klasor));
            // The client files come from the archive that the shared server serves.
            foreach (string d in Ortam.IstemciDosyalari) Assert.True(File.Exists(Path.Combine(klasor, d)), d);
            string kaldir = Path.Combine(klasor, "Kaldir.exe");
            Assert.True(File.Exists(kaldir));
            Assert.Equal(klasor, Ortam.Kayit(ev, "InstallLocation"));
            // UninstallString is the quoted path of Kaldir.exe; the quiet form adds /sessiz after
            // the quotes.
            Assert.Equal("\"" + kaldir + "\"", Ortam.Kayit(ev, "UninstallString"));
            Assert.Equal("\"" + kaldir + "\" /sessiz", Ortam.Kayit(ev, "QuietUninstallString"));
            // No download leftovers such as the archive or its part file may stay in the folder.
            Assert.Empty(Directory.GetFiles(klasor, ".alchemy-paket-*"));
            // /kisayolsuz suppresses the desktop shortcut.
            Assert.False(File.Exists(Ortam.Masaustu(ev)));
        }

        [Fact]
        public void SessizKurulumBosKlasordeLauncherOlmadanHataVerir()
        {
            // The target folder does not exist yet; the installer creates it.
            string ev = Ortam.YeniKlasor("ev"), klasor = Path.Combine(Ortam.YeniKlasor("bos"), "AlchemyClient");
            Assert.Equal(1, Ortam.Calistir(Ortam.Kurulum, ev, "/sessiz", "/kisayolsuz", "/hedef", klasor));
            Assert.True(File.Exists(Path.Combine(klasor, Ortam.IstemciDosyalari[0])));
            Assert.False(File.Exists(Path.Combine(klasor, "AlchemyLauncher.exe")));
            // A failed install records nothing in the registry.
            Assert.Null(Ortam.Kayit(ev, "InstallLocation"));
        }

        [Fact]
        public void KisayollaKurulurVeSessizKaldirmaHepsiniSiler()
        {
            string ev = Ortam.YeniKlasor("ev"), klasor = Ortam.LauncherliKlasor();
            string ayarlar = Path.Combine(ev, ".config", "AlchemyLauncher");
            Directory.CreateDirectory(ayarlar);
            File.WriteAllText(Path.Combine(ayarlar, "ayar.json"), "{}");
            string launcher = Path.Combine(klasor, "AlchemyLauncher.exe");
            // Without /kisayolsuz, both the desktop and the Start menu shortcut are created, each
            // pointing at the launcher.
            Assert.Equal(0, Ortam.Calistir(Ortam.Kurulum, ev, "/sessiz", "/hedef", klasor));
            foreach (string lnk in new[] { Ortam.Masaustu(ev), Ortam.BaslatMenusu(ev) })
                Assert.Equal(launcher, Ortam.Islem("KisayolHedefi", lnk));

            // /ayarlar also removes the launcher's settings folder under HOME/.config.
            Assert.Equal(0, Ortam.Calistir(Path.Combine(klasor, "Kaldir.exe"), ev, "/sessiz", "/ayarlar"));
            Assert.False(File.Exists(launcher));
            Assert.Null(Ortam.Kayit(ev, "InstallLocation"));
            Assert.False(Directory.Exists(ayarlar));
            Assert.False(File.Exists(Ortam.Masaustu(ev)));
            Assert.False(File.Exists(Ortam.BaslatMenusu(ev)));
            // Uninstalling removes the launcher, the registry values and the shortcuts, but leaves
            // the client files in place.
            foreach (string d in Ortam.IstemciDosyalari) Assert.True(File.Exists(Path.Combine(klasor, d)), d);
        }

        [Fact]
        public void KaldirmaBaskaProgramaGidenKisayoluBirakir()
        {
            string ev = Ortam.YeniKlasor("ev"), klasor = Ortam.LauncherliKlasor();
            string kaldir = Path.Combine(klasor, "Kaldir.exe");
            // A copy of the installer named Kaldir.exe acts as the uninstaller.
            File.Copy(Ortam.Kurulum, kaldir);
            Ortam.Islem("KisayolYap", Ortam.Masaustu(ev), "/opt/baska/Baska.exe", "/opt/baska");
            Ortam.Islem("KisayolYap", Ortam.BaslatMenusu(ev), Path.Combine(klasor, "AlchemyLauncher.exe"), klasor);
            // No install is recorded, so Kaldir.exe takes the folder it runs from.
            Assert.Equal(0, Ortam.Calistir(kaldir, ev, "/sessiz"));
            Assert.Equal("/opt/baska/Baska.exe", Ortam.Islem("KisayolHedefi", Ortam.Masaustu(ev)));
            // Only the shortcut leading to this folder's launcher is removed; the one leading to
            // another program stays with its target unchanged.
            Assert.False(File.Exists(Ortam.BaslatMenusu(ev)));
        }
    }

    /// <summary>/launcherdene: the launcher alone; the exit code is its version's minor part, or -1.</summary>
    public class LauncherTestleri
    {
        [Fact]
        public void LauncherDeneOncekiLauncherSurumunuVerir()
        {
            // 9 is the minor part of the copied launcher's file version.
            Assert.Equal(9, Ortam.Calistir(Ortam.Kurulum, Ortam.YeniKlasor("ev"), "/launcherdene", Ortam.LauncherliKlasor()));
        }

        [Fact]
        public void LauncherDeneLaunchersizEksiBirVerir()
        {
            string klasor = Path.Combine(Ortam.YeniKlasor("bos"), "yeni");
            // -1 as the system reports a process's exit code.
            Assert.Equal(255, Ortam.Calistir(Ortam.Kurulum, Ortam.YeniKlasor("ev"), "/launcherdene", klasor));
            // /launcherdene creates the missing folder even though no launcher can be obtained.
            Assert.True(Directory.Exists(klasor));
        }
    }
}
