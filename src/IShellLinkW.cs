/*
 * Declares the managed view of the Windows shell link COM interface, so other code can call its
 * native methods to read and write a link's target, arguments, working folder, description, icon
 * and hotkey.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AlchemyKurulum
{
    /// <summary>
    /// The interface derives only from IUnknown, so each member maps to a vtable slot in
    /// declaration order after IUnknown's three methods. Reordering, removing or inserting a member
    /// would shift every later call to the wrong native slot.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
     Guid("000214F9-0000-0000-C000-000000000046")]
    internal interface IShellLinkW
    {
        /// <summary>
        /// Every getter that takes a StringBuilder expects the caller to pass a builder with
        /// capacity of at least the given length in characters. Native code writes the wide string
        /// into that buffer.
        /// </summary>
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder dosya, int uzunluk, IntPtr veri, int bayrak);
        void GetIDList(out IntPtr liste);
        void SetIDList(IntPtr liste);
        void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder ad, int uzunluk);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string ad);
        void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder klasor, int uzunluk);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string klasor);
        void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder arg, int uzunluk);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string arg);
        void GetHotkey(out short tus);
        void SetHotkey(short tus);
        void GetShowCmd(out int goster);
        void SetShowCmd(int goster);
        /// <summary>
        /// The icon index comes back through the out parameter, alongside the path written into the
        /// buffer.
        /// </summary>
        void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder yol, int uzunluk, out int sira);
        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string yol, int sira);
        void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string yol, int ayrilmis);
        void Resolve(IntPtr pencere, int bayrak);
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string dosya);
    }
}
