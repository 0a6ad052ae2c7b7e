/*
 * Declares COM interop interfaces for shell folder objects. A Folder gives its title and the
 * column details for an item, and ParseName turns a name into a FolderItem; FolderItem2 adds
 * property lookup by name. No member has a managed body: the runtime forwards each call to the COM
 * object, and strings cross as BSTRs.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>
    /// ComImport with this Guid binds the interface to an existing COM interface rather than
    /// defining a new one.
    /// </summary>
    [ComImport]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [DefaultMember("Title")]
    public interface Folder
    {
        [DispId(0)]
        string Title
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743813)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItem ParseName([In][MarshalAs(UnmanagedType.BStr)] string bName);

        /// <summary>
        /// The item is passed as a VARIANT, so the call takes a boxed value rather than a typed
        /// FolderItem.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743817)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDetailsOf([In][MarshalAs(UnmanagedType.Struct)] object vItem, [In] int iColumn);
    }

    [ComImport]
    [DefaultMember("Name")]
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    public interface FolderItem
    {
        [DispId(0)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    [ComImport]
    [Guid("EDC817AA-92B8-11D1-B075-00C04FC33AA5")]
    [DefaultMember("Name")]
    public interface FolderItem2: FolderItem
    {
        /// <summary>
        /// Redeclared with new so this interface lists its own Name accessors ahead of
        /// ExtendedProperty, because an imported COM interface does not inherit slots from a
        /// managed base.
        /// </summary>
        [DispId(0)]
        new string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809345)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object ExtendedProperty([In][MarshalAs(UnmanagedType.BStr)] string bstrPropName);
    }

}
