using System.Runtime.InteropServices;

namespace CalleZo.Redemption
{
    public static partial class RedemptionSafeItem
    {
        /// <summary>
        /// COM's base interface. NewRedemptionObject asks the class factory for it, and the
        /// caller's cast to a Redemption interface queries the object for that interface.
        /// </summary>
        [ComImport]
        [ComVisible(false)]
        [Guid("00000000-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IUnknown
        {
        }
    }
}
