/*
 * Entry point that picks install or uninstall mode from the executable's file name or the /kaldir
 * switch, then reads case-insensitive switches. The /launcherdene switch returns at once with
 * LauncherIndir.Indir's result. With /sessiz the work runs without a window and the exit code is 0
 * or 1; otherwise Pencere runs the interactive flow.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace AlchemyKurulum
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms and its COM-based dialogs, such as the folder browser, need a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            bool kaldir = Path.GetFileName(Application.ExecutablePath)
                .Equals(Sabit.Kaldirici, StringComparison.OrdinalIgnoreCase);
            bool sessiz = false, kisayolsuz = false, ayarlar = false;
            string hedef = null;
            for (int i = 0; i < args.Length; i++)
            {
                // Only the switch names are lowercased; values taken after /hedef or /launcherdene
                // keep their original text.
                string a = args[i].ToLowerInvariant();
                if (a == "/kaldir") kaldir = true;
                else if (a == "/sessiz") sessiz = true;
                else if (a == "/kisayolsuz") kisayolsuz = true;
                else if (a == "/ayarlar") ayarlar = true;
                else if (a == "/hedef" && i + 1 < args.Length) hedef = args[++i];
                else if (a == "/launcherdene" && i + 1 < args.Length)
                {
                    try
                    {
                        // Processing stops here, ignoring later arguments; any exception from path
                        // handling, folder creation or the download gives exit code -1.
                        string k = Path.GetFullPath(args[++i]);
                        Directory.CreateDirectory(k);
                        return LauncherIndir.Indir(Path.Combine(k, Sabit.Exe), delegate { });
                    }
                    catch { return -1; }
                }
            }

            if (sessiz)
            {
                try
                {
                    // The progress callback does nothing, since no window shows progress.
                    Action<string, double> sus = delegate { };
                    if (kaldir) Islem.Kaldir(ayarlar, sus);
                    else
                    {
                        string k = hedef ?? Islem.KuruluKlasor() ?? Sabit.VarsayilanKlasor;
                        // An explicit /hedef is used as given even with spaces. Only a reported or
                        // default folder containing a space is replaced by the default.
                        if (hedef == null && k.IndexOf(' ') >= 0) k = Sabit.VarsayilanKlasor;
                        // /kisayolsuz turns off both the desktop and the Start menu shortcut.
                        Islem.Kur(k, !kisayolsuz, !kisayolsuz, sus);
                    }
                    // Silent mode returns 0 on success and 1 on any exception.
                    return 0;
                }
                catch { return 1; }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Pencere(kaldir));
            return 0;
        }
    }
}
