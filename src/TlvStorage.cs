/*
 * Wraps a native tag-length-value store held through one handle. The constructor obtains the
 * handle, the finalizer hands it to tlv_clean, and every public method forwards to the extern of
 * the same name with that handle prepended. Lengths cross as UIntPtr to match a native size type,
 * and results come back as unchanged TlvResult codes. The read methods pass the array length in as
 * capacity and return the length the native side reports.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    public class TlvStorage
    {
        public enum TlvResult
        {
            /// <summary>
            /// The members after TLV_RESULT_OK are numbered implicitly 1 to 5. Native return values
            /// are cast straight to this enum, so inserting or reordering members changes how
            /// results are read.
            /// </summary>
            TLV_RESULT_OK = 0,
            TLV_RESULT_INVALID,
            TLV_RESULT_MISSING,
            TLV_RESULT_ALREADY_PRESENT,
            TLV_RESULT_CORRUPTED,
            TLV_RESULT_BUFFER_OVERFLOW
        }

        /// <summary>
        /// Internal, so other classes in the assembly can pass this handle to native calls
        /// directly.
        /// </summary>
        internal IntPtr store;

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void tlv_init(out IntPtr store);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void tlv_clean(out IntPtr store);
        /// <summary>
        /// Each extern shares its name with a public instance method below; the extra leading
        /// IntPtr parameter lets overload resolution pick the extern when store is passed.
        /// </summary>
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult addTag(IntPtr store, TlvTag tag, byte[] value, UIntPtr len);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult addTagStr(IntPtr store, TlvTag tag, string value);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult forceAddTag(IntPtr store, TlvTag tag, byte[] value, UIntPtr len);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult replaceTag(IntPtr store, TlvTag tag, byte[] value, UIntPtr len);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult readTag(IntPtr store, TlvTag tag, byte[] value, ref UIntPtr len);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult readTagStr(IntPtr store, TlvTag tag, StringBuilder value);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult removeTag(IntPtr store, TlvTag tag);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult findTag(IntPtr store, TlvTag tag);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult setBuffer(IntPtr store, byte[] buffer, UIntPtr len);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult addBuffer(IntPtr store, byte[] buffer, UIntPtr len);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult forceAddBuffer(IntPtr store, byte[] buffer, UIntPtr len);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult readBuffer(IntPtr store, byte[] buffer, ref UIntPtr len);
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TlvResult clearStore(IntPtr store);

        public TlvStorage()
        {
            tlv_init(out store);
        }

        ~TlvStorage()
        {
            // Runs only at garbage-collector finalization; there is no Dispose here, so callers do
            // not control when the store is released.
            tlv_clean(out store);
        }
       
        public TlvResult addTag(TlvTag tag, byte[] value, uint len)
        {
            // len is passed as given rather than taken from value.Length, so it can cover just a
            // prefix of the array.
            return addTag(store, tag, value, (UIntPtr)len);
        }

        public TlvResult addTagStr(TlvTag tag, string value)
        {
            return addTagStr(store, tag, value);
        }

        public TlvResult forceAddTag(TlvTag tag, byte[] value, uint len)
        {
            return forceAddTag(store, tag, value, (UIntPtr)len);
        }

        public TlvResult replaceTag(TlvTag tag, byte[] value, uint len)
        {
            return replaceTag(store, tag, value, (UIntPtr)len);
        }

        public TlvResult readTag(TlvTag tag, byte[] value, out uint len)
        {
            // The capacity goes in as the full array length; for a 32-byte array, uintLen starts
            // at 32 and ends as whatever the native call wrote back.
            UIntPtr uintLen = (UIntPtr)value.Length;
            TlvResult result = readTag(store, tag, value, ref uintLen);
            // The cast back to uint keeps only the low 32 bits of the native size.
            len = (uint)uintLen;
            return result;
        }

        public TlvResult readTagStr(TlvTag tag, StringBuilder value)
        {
            // The StringBuilder's capacity bounds what the native side can write, so it must be
            // sized before the call.
            return readTagStr(store, tag, value);
        }

        public TlvResult removeTag(TlvTag tag)
        {
            return removeTag(store, tag);
        }

        public TlvResult findTag(TlvTag tag)
        {
            return findTag(store, tag);
        }

        public TlvResult setBuffer(byte[] buffer, uint len)
        {
            return setBuffer(store, buffer, (UIntPtr)len);
        }

        public TlvResult addBuffer(byte[] buffer, uint len)
        {
            return addBuffer(store, buffer, (UIntPtr)len);
        }

        public TlvResult forceAddBuffer(byte[] buffer, uint len)
        {
            return forceAddBuffer(store, buffer, (UIntPtr)len);
        }

        public TlvResult readBuffer(byte[] buffer, out uint len)
        {
            // Same capacity-in, length-out exchange as readTag, applied to the whole stored
            // buffer.
            UIntPtr uintLen = (UIntPtr)buffer.Length;
            TlvResult result = readBuffer(store, buffer, ref uintLen);
            len = (uint)uintLen;
            return result;
        }

        public TlvResult clear()
        {
            // store is left unchanged here, whereas the finalizer passes it as an out argument to
            // tlv_clean.
            return clearStore(store);
        }
    }
}
