/*
 * Supplies printout handlers whose preparePrintout calls a routine in libeService_integration.dll
 * with the handler's printoutCtx and the shared EcrLib.ecrCtx, plus a marshaler that moves strings
 * across the native boundary as Windows-1250 bytes. The handlers come in customer and merchant
 * pairs for e-voucher, transaction and fiscal transaction printouts. Each pair uses one native
 * entry point and differs only in the customerCopy argument, and each preparePrintout returns the
 * native pr_Result unchanged.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    /// <summary>
    /// Each class declares its own private import of the same native export, so both e-voucher
    /// classes reach one function; false here asks for the merchant copy.
    /// </summary>
    class EvoucherMerchantPrintout : SimplePrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_prepareEvoucherPrintout(IntPtr printoutCtx, IntPtr ecrCtx, bool customerCopy);

        public override pr_Result preparePrintout()
        {
            return pr_prepareEvoucherPrintout(printoutCtx, EcrLib.ecrCtx, false);
        }
    }

    class EvoucherCustomerPrintout : SimplePrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_prepareEvoucherPrintout(IntPtr printoutCtx, IntPtr ecrCtx, bool customerCopy);
        public override pr_Result preparePrintout()
        {
            // True here asks the shared native routine for the customer copy.
            return pr_prepareEvoucherPrintout(printoutCtx, EcrLib.ecrCtx, true);
        }
    }

    /// <summary>
    /// Converts strings to and from null-terminated Windows-1250 byte buffers at the native
    /// boundary; the runtime obtains it through the static GetInstance method every
    /// ICustomMarshaler type provides.
    /// </summary>
    class Win1250Marshaler : ICustomMarshaler
    {
        static Win1250Marshaler static_instance;

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            // Null becomes a null pointer with no allocation made.
            if (managedObj == null) 
            { 
                return IntPtr.Zero; 
            }

            if (!(managedObj is string))
            {
                throw new MarshalDirectiveException("Win1250Marshaler must be used on a string.");
            }

            byte[] buffer = Encoding.GetEncoding(1250).GetBytes((string)managedObj);
            // One extra byte holds the terminator; Windows-1250 uses one byte per character, so a
            // 5-character string needs 5 bytes plus 1, 6 in total.
            IntPtr ptr = Marshal.AllocHGlobal(buffer.Length + 1);
            Marshal.Copy(buffer, 0, ptr, buffer.Length);

            // Null terminate. 
            Marshal.WriteByte(ptr + buffer.Length, 0);
            return ptr;
        }

        public unsafe object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
            {
                return null;
            }

            // Get the 0 termination. 
            byte* termPos = (byte*)pNativeData.ToPointer();
            // Advances one byte at a time until a zero byte, so the native string must be
            // zero-terminated for the scan to stop.
            for (; *termPos != 0; termPos += 1) ;

            // The byte distance between the pointers is the string length.
            int length = (int)((long)termPos - pNativeData.ToInt64());
            // For two text bytes followed by a zero, length is 2 and the copy leaves the
            // terminator out.
            byte[] buffer = new byte[length];
            Marshal.Copy(pNativeData, buffer, 0, length);

            return Encoding.GetEncoding(1250).GetString(buffer);
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            // Releases the buffer allocated with AllocHGlobal in MarshalManagedToNative.
            Marshal.FreeHGlobal(pNativeData);
        }

        /// <summary>
        /// Managed strings need no release, so there is nothing to do.
        /// </summary>
        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            // -1 reports no fixed native size, since each string's buffer length varies.
            return -1;
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            // The cookie is ignored; one lazily created instance is handed to every caller.
            if (static_instance == null)
            {
                return static_instance = new Win1250Marshaler();
            }
            else return static_instance;
        }
    }

    internal class TransactionCustomerPrintout : SimplePrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_prepareTransactionPrintout(IntPtr printoutCtx, IntPtr ecrCtx, bool customerCopy);
        public override pr_Result preparePrintout()
        {
            // True asks the shared transaction routine for the customer copy;
            // TransactionMerchantPrintout passes false.
            return pr_prepareTransactionPrintout(printoutCtx, EcrLib.ecrCtx, true);
        }
    }

    internal class TransactionMerchantPrintout : SimplePrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_prepareTransactionPrintout(IntPtr printoutCtx, IntPtr ecrCtx, bool customerCopy);
        public override pr_Result preparePrintout()
        {
            return pr_prepareTransactionPrintout(printoutCtx, EcrLib.ecrCtx, false);
        }
    }

    class TransactionCustomerFiscalPrintout : SimplePrintoutHandler 
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_prepareTransactionFiscalPrintout(IntPtr printoutCtx, IntPtr ecrCtx, bool customerCopy);
        public override pr_Result preparePrintout()
        {
            // Same split for the fiscal routine: true here for the customer copy, false in the
            // merchant class below.
            return pr_prepareTransactionFiscalPrintout(printoutCtx, EcrLib.ecrCtx, true);
        }
    }

    class TransactionMerchantFiscalPrintout : SimplePrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_prepareTransactionFiscalPrintout(IntPtr printoutCtx, IntPtr ecrCtx, bool customerCopy);
        public override pr_Result preparePrintout()
        {
            return pr_prepareTransactionFiscalPrintout(printoutCtx, EcrLib.ecrCtx, false);
        }
    }
}
