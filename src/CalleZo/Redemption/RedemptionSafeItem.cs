using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.Common.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace CalleZo.Redemption
{
    /// <summary>
    /// RedemptionSafeItem loader class - this class is kind of a wrapper as it simplifies
    /// loading the Redemption dlls into 32/64-bit processes. It also servers as a
    /// centralized place for all code required for working with Redemption. Make changes
    /// carefully and validate them against the Redemption demo projects.
    /// </summary>
    public static partial class RedemptionSafeItem
    {
        private static Guid MailItemGuid;
        private static Guid MeetingItemGuid;
        private static Guid MapiUtilsGuid;
        private static Guid IClassFactoryGuid;
        private static Guid IUnknownGuid;
        private static IntPtr _dllGetClassObject;
        private static global::Redemption.MAPIUtils _MAPIUtils = null;

        /// <summary>
        /// The static type constructor of the RedemptionLoader class. The static constructor
        /// initializes the GUID declarations and loads either the 32-bit or 64-bit version of
        /// the Redemption dll into the process.
        /// </summary>
        static RedemptionSafeItem()
        {
            // Redemption Component GUID Definitions
            MailItemGuid = new Guid("741BEEFD-AEC0-4AFF-84AF-4F61D15F5526");
            MeetingItemGuid = new Guid("FA2CBAFB-F7B1-4F41-9B7A-73329A6C1CB7");
            MapiUtilsGuid = new Guid("4A5E947E-C407-4DCC-A0B5-5658E457153B");

            //COM GUID Constants
            IClassFactoryGuid = new Guid("00000001-0000-0000-C000-000000000046");
            IUnknownGuid = new Guid("00000000-0000-0000-C000-000000000046");

            // Obtain a pointer to Redemption's exported DllGetClass Function.
            _dllGetClassObject = IntPtr.Zero;
            _MAPIUtils = null;

            // 32/64-bit Assembly directory
            string assemblyDirectory = string.Empty;
            Uri codeBaseUri;
            // If the calling assembly's CodeBase cannot be parsed as a URI, the AppDomain base
            // directory is used to locate the dll instead.
            if (!Uri.TryCreate(Assembly.GetCallingAssembly().CodeBase, UriKind.RelativeOrAbsolute, out codeBaseUri))
            {
                assemblyDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                assemblyDirectory = System.IO.Path.GetDirectoryName(codeBaseUri.LocalPath);
            }

            // Load the dll into the process.
            IntPtr hMod = IntPtr.Zero;
            string strDllPath = string.Empty;
            // The pointer size picks the dll that matches the process bitness, because a 32-bit
            // process cannot load the 64-bit dll and the reverse also fails.
            if (IntPtr.Size == 8)
            {
                strDllPath = assemblyDirectory + @"\Redemption64.dll";
            }
            else
            {
                strDllPath = assemblyDirectory + @"\Redemption.dll";
            }

            // Loading by full path from the add-in folder means no COM registration is needed, and
            // objects come from DllGetClassObject rather than CoCreateInstance.
            hMod = Win32NativeMethods.LoadLibraryW(strDllPath);
            // Both failures throw from the static constructor, so every later use of this class
            // fails with TypeInitializationException for the rest of the process.
            if (hMod.Equals(IntPtr.Zero))
            {
                throw new Exception(string.Format("Could not load '{0}'\nMake sure the dll exists.", strDllPath));
            }

            // Get the address of 'DllGetClass'
            _dllGetClassObject = Win32NativeMethods.GetProcAddress(hMod, "DllGetClassObject");
            if (_dllGetClassObject.Equals(IntPtr.Zero))
            {
                throw new Exception("Could not retrieve a pointer to the 'DllGetClassObject' function exported by the dll");
            }
        }

        /// <summary>
        /// Private class containing the kernel32 functions used to load the Redemption dll
        /// </summary>
        private class Win32NativeMethods
        {
            /// <summary>
            /// Export names are plain ANSI strings, so GetProcAddress is bound with CharSet.Ansi
            /// while LoadLibraryW takes the Unicode path.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
            public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

            [DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode)]
            public static extern IntPtr LoadLibraryW(string lpFileName);
        }

        /// <summary>
        /// DllGetClassObject has to be declared in a delegate to load the Redemption dll into 32-bit and 64-bit processes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate int DllGetClassObject(ref Guid classId, ref Guid interfaceId, [MarshalAs(UnmanagedType.Interface)] out Object ppunk);

        [ComImport]
        [ComVisible(false)]
        [Guid("00000001-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory
        {
            void CreateInstance([MarshalAs(UnmanagedType.Interface)] Object pUnkOuter, ref Guid refiid, [MarshalAs(UnmanagedType.Interface)] out Object ppunk);
            void LockServer(bool fLock);
        }

        /// <summary>
        /// The MAPIUtils instance is created on first use and then cached for every later header
        /// and SMTP address lookup.
        /// </summary>
        internal static global::Redemption.MAPIUtils MAPIUtils { get => _MAPIUtils = _MAPIUtils ?? (global::Redemption.MAPIUtils)RedemptionSafeItem.NewRedemptionObject(MapiUtilsGuid); }

        /// <summary>
        /// Get an instance of a SafeMailItem.
        /// </summary>
        public static global::Redemption.SafeMailItem GetSafeMailItem() => (global::Redemption.SafeMailItem)NewRedemptionObject(MailItemGuid);

        /// <summary>
        /// Get an instance of a SafeMeetingItem (a.k.a. appointment item).
        /// </summary>
        public static global::Redemption.SafeMeetingItem GetSafeMeetingItem() => (global::Redemption.SafeMeetingItem)NewRedemptionObject(MeetingItemGuid);

        /// <summary>
        /// A new class factory is requested and a new object is created on every call. The caller
        /// owns the returned object and must release it.
        /// </summary>
        internal static IUnknown NewRedemptionObject(Guid guid)
        {
            Object ppunk;

            // A nonzero HRESULT means the dll does not provide the requested class id.
            if (((DllGetClassObject)Marshal.GetDelegateForFunctionPointer(_dllGetClassObject, typeof(DllGetClassObject))).Invoke(ref guid, ref IClassFactoryGuid, out ppunk) != 0)
            {
                throw new Exception("DllGetClassObject failed");
            }

            // The object is requested as IUnknown here, and the caller's cast to the Redemption
            // type performs the interface query.
            var classfactory = ppunk as IClassFactory;
            if (classfactory != null)
            {
                classfactory.CreateInstance(null, ref IUnknownGuid, out ppunk);
                return ppunk as IUnknown;
            }

            throw new Exception("RedemptionLoader.NewRedemptionObject() failed");
        }

        /// <summary>
        /// Gets the SMTP designated email address from a Redemption SafeRecipient.
        /// </summary>
        public static string GetSMTPEmailAddress(global::Redemption.SafeRecipient safeRecipient)
        {
            if (safeRecipient == null)
            {
                throw new ArgumentNullException(nameof(safeRecipient));
            }

            if (safeRecipient.AddressEntry == null)
            {
                throw new Exception("safeRecipient.AddressEntry must not be null.");
            }

            if (safeRecipient.AddressEntry.MAPIOBJECT == null)
            {
                throw new Exception("safeRecipient.AddressEntry.MAPIOBJECT must not be null.");
            }

            // If the address entry does not expose the SMTP property or the read fails, the
            // recipient's stored Address is used instead, which may not be an SMTP address.
            try
            {
                // 0x39FE001F is the property tag for the SMTP address. The low word 001F marks it
                // as a Unicode string.
                int PR_SMTP_ADDRESS = 0x39FE001F;
                return (string)MAPIUtils.HrGetOneProp(safeRecipient.AddressEntry.MAPIOBJECT, PR_SMTP_ADDRESS);
            }
            catch (System.Exception)
            {
            }

            return safeRecipient.Address;
        }

        /// <summary>
        /// Gets the Internet Headers as a string from a Redemption _ISafeItem.
        /// </summary>
        /// <param name="safeItem">A Redemption _ISafeItem</param>
        public static string GetSafeItemHeadersString(this global::Redemption._ISafeItem safeItem)
        {
            if (safeItem == null)
            {
                throw new ArgumentNullException(nameof(safeItem));
            }

            if (safeItem.Item == null)
            {
                throw new Exception("The Item property must be set on the Redemption _ISafeItem instance to get Headers.");
            }

            if (safeItem.Item.MAPIOBJECT == null)
            {
                throw new Exception("The safeItem.Item property does not support the MAPIOBJECT property needed to retrieve Headers.");
            }

            // 0x7D001F is the transport headers tag, also a Unicode string. A message without
            // headers makes HrGetOneProp fail, and that error reaches the caller uncaught.
            var PR_TRANSPORT_MESSAGE_HEADERS = 0x7D001F;
            return (string)MAPIUtils.HrGetOneProp(safeItem.Item.MAPIOBJECT, PR_TRANSPORT_MESSAGE_HEADERS);
        }

        public static void Send(object item)
        {
            global::Redemption._ISafeItem safeItem = null;

            try
            {
                // Only Outlook MailItem and MeetingItem are accepted. Any other type throws before
                // a Redemption object is created, so the finally block releases a null reference.
                if (item is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    safeItem = (global::Redemption.SafeMailItem)NewRedemptionObject(MailItemGuid);
                }
                else
                {
                    if (item is Microsoft.Office.Interop.Outlook.MeetingItem)
                    {
                        safeItem = (global::Redemption.SafeMeetingItem)NewRedemptionObject(MeetingItemGuid);
                    }
                    else
                    {
                        throw new Exception("item type is neither MailItem nor MeetingItem.");
                    }
                }

                if (safeItem != null)
                {
                    // Sending through the wrapper avoids the Outlook security prompt that a direct
                    // MailItem.Send would raise.
                    safeItem.Item = item;
                    safeItem.Send();
                }
            }
            finally
            {
                // The wrapper is released even when Send throws. The Outlook item belongs to the
                // caller and is not released here.
                ComUtilities.ReleaseComObject(safeItem);
            }
        }
    }
}
