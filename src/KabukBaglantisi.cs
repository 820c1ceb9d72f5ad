using System.Runtime.InteropServices;

namespace AlchemyKurulum
{
    /// <summary>
    /// COM interop declaration for the Windows shell's link object; the GUID identifies the
    /// ShellLink class, which is used through IShellLinkW and IPersistFile.
    /// </summary>
    [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
    internal class KabukBaglantisi
    {
    }
}
