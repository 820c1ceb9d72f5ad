// Stand-in for the launcher program that the installer downloads and starts: an AlchemyLauncher.exe
// with file version 1.9.0.0 that opens a window titled "Alchemy Launcher" and nothing more. It
// carries no signature, so the installer's signature check always refuses it as a download.
using System;
using System.Windows.Forms;

namespace AlchemyLauncher
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new Form { Text = "Alchemy Launcher" });
        }
    }
}
