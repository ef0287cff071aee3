/*
 * Declares the part of Outlook's COM object model needed to create a mail item, set its subject
 * and body, add attachments and show it. Each interface is matched to Outlook's by its GUID, and
 * the IDispatch ones are called late-bound through each member's DispId, so those numbers must
 * stay as they are. The types chain together as follows: new Application() creates
 * ApplicationClass; CreateItem(olMailItem) returns an object that is cast to _MailItem; and that
 * item's Subject, Body, Attachments.Add and Display are used on it.
 */
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The attachment collection of a mail item, reached through _MailItem.Attachments; because it
    /// extends IEnumerable it can be walked with foreach.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Reflection.DefaultMember("Item")]
    [global::System.Runtime.InteropServices.Guid("0006303C-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface Attachments : global::System.Collections.IEnumerable
    {
        /// <summary>
        /// Every parameter is marshaled as a VARIANT, so any object can be passed. The last three
        /// are Optional, so C# callers may leave them out and Type.Missing is sent in their place.
        /// The new attachment comes back as an interface pointer typed as Attachment.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(101)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        Attachment Add([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Source, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Type, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Position, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object DisplayName);
    }

    /// <summary>
    /// The mail item as seen through IDispatch; CreateItem returns a plain object that callers must
    /// cast to this interface before using any of these members.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifier]
    [global::System.Runtime.InteropServices.Guid("00063034-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface _MailItem
    {
        /// <summary>
        /// The property and its getter both carry the same DispId, because the runtime dispatches
        /// the accessor call itself by that number.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(63509)]
        Attachments Attachments
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [global::System.Runtime.InteropServices.DispId(63509)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The subject text, marshaled as a BSTR in both directions.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(55)]
        string Subject
        {
            // The BSTR returned by Outlook is converted into a managed string.
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(55)]
            get;
            // The setter's value is marked In, so the managed string is converted to a BSTR for
            // the call and nothing is copied back.
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.In]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(55)]
            set;
        }

        /// <summary>
        /// Shows the item. Modal is an optional VARIANT; if it is left out, Type.Missing is sent,
        /// and Outlook's own default applies.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(61606)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Display(
            [global::System.Runtime.InteropServices.In]
            [global::System.Runtime.InteropServices.Optional]
            [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            object Modal);
        /// <summary>
        /// The item's body text, marshaled the same way as Subject.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(37120)]
        string Body
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(37120)]
            get;
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: global::System.Runtime.InteropServices.In]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(37120)]
            set;
        }
    }

    /// <summary>
    /// TypeIdentifier with a scope GUID and a type name lets this enum be treated as equivalent to
    /// Outlook's own OlItemType. The numbers are passed to CreateItem as plain integers, so each
    /// value must match Outlook's numbering.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType
    {
        /// <summary>
        /// Passing this to CreateItem produces an item that can be cast to _MailItem.
        /// </summary>
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7,
        /// <summary>
        /// The numbering jumps from 7 to 11. The values are sent as they stand, so they must not be
        /// renumbered into a continuous run.
        /// </summary>
        olMobileItemSMS = 11,
        olMobileItemMMS = 12
    }

    /// <summary>
    /// Outlook's Application object as created by <c>new Application()</c>: the coclass
    /// interface, which the compiler turns into the creation of <see cref="ApplicationClass"/>.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("00063001-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.CoClass(typeof(ApplicationClass))]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface Application : _Application
    {
    }

    /// <summary>
    /// The Outlook Application interface; only CreateItem is declared, called through IDispatch
    /// by its DispId.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("00063001-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Application
    {
        /// <summary>
        /// Creates a new, unsaved item of the given type (a _MailItem for olMailItem).
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(266)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        object CreateItem([global::System.Runtime.InteropServices.In] OlItemType ItemType);
    }

    /// <summary>
    /// The Outlook Application coclass; creating it starts (or connects to) Outlook through COM.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("0006F03A-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.ClassInterface(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class ApplicationClass
    {
    }

    /// <summary>
    /// An attachment of an Outlook item, as returned by Attachments.Add; no member is used.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("00063007-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface Attachment
    {
    }
}
