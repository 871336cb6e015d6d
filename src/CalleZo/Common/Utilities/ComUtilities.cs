using System;

using CalleZo.Common.Logging;

namespace CalleZo.Common.Utilities
{
    /// <summary>
    /// This class is used to provide utilities for use with COM objects.
    /// </summary>
    public static class ComUtilities
    {
        /// <summary>
        /// Call Marshal.ReleaseComObject to decrement the RCW count on the COM interface.
        /// </summary>
        /// <param name="comObject">Definitely interop parameters.</param>
        public static void ReleaseComObject(this object comObject)
        {
            // Null is accepted and ignored, so callers can release optional objects without
            // checking first.
            if (comObject == null) return;

            try
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
                // This only clears the local parameter; the caller's reference still points at the
                // released wrapper.
                comObject = null;
            }
            catch
            {
                // System.Runtime.InteropServices.InvalidComObjectException
                // System.ArgumentException
                // These exceptions appear to occur if Marshal.ReleaseComObject is called and the
                // ref count on the COM object is already zero.  They are swallowed.
            }
        }
    }
}
