using System;
using System.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IWshRuntimeLibrary
{
    #region Interfaces

    /// <summary>
    /// Provides access to an individual URL or shortcut object.
    /// </summary>
    [ComImport]
    [DefaultMember("FullName")]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshShortcut
    {
        /// <summary>
        /// Gets the full path of the shortcut.
        /// This is a read-only value.
        /// </summary>
        /// <remarks></remarks>
        [DispId(0)]
        string FullName { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        /// <summary>
        /// Gets and sets the text that will be displayed by the icon for the shortcut.
        /// </summary>
        /// <remarks></remarks>
        [DispId(0x3e9)]
        string Description { [DispId(0x3e9)] [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
        /// <summary>
        /// Gets and sets the path to the file containing the icon for the shortcut.
        /// </summary>
        /// <remarks></remarks>
        [DispId(0x3eb)]
        string IconLocation { [DispId(0x3eb)] [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(0x3eb), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
        /// <summary>
        /// Gets or sets the path to the executable associated with the shortcut.
        /// </summary>
        /// <remarks></remarks>
        [DispId(0x3ed)]
        string TargetPath { [DispId(0x3ed)] [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }
        
        /// <summary>
        /// Saves the shortcut.
        /// </summary>
        /// <remarks></remarks>
        [DispId(0x7d1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Save();
    }
    #endregion
}
