/*
 * Custom marshaler that turns managed strings into null-terminated UTF-8 buffers on the unmanaged
 * heap, and decodes such buffers back into strings. The runtime gets one shared instance through
 * GetInstance. It calls MarshalManagedToNative before a native call and CleanUpNativeData after
 * it. The pointer set ensures that only buffers made here are freed.
 */
namespace LegacyParser
{
    using System;
    using System.Collections.Concurrent;
    using System.Runtime.InteropServices;
    using System.Text;

    public class Utf8Marshaler : ICustomMarshaler
    {
        /// <summary>
        /// Created lazily on the first GetInstance call; the cookie is ignored.
        /// </summary>
        private static Utf8Marshaler instance;

        // Only the buffers allocated here are freed; strings handed back by the native side stay its own.
        private readonly ConcurrentDictionary<IntPtr, bool> allocatedBuffers = new ConcurrentDictionary<IntPtr, bool>();

        public IntPtr MarshalManagedToNative(object managed)
        {
            if (managed == null)
            {
                return IntPtr.Zero;
            }

            if (!(managed is string str))
            {
                throw new MarshalDirectiveException("Utf8Marshaler must be used on a string.");
            }

            var utf8EncodedString = Encoding.UTF8.GetBytes(str);
            // Allocates one extra byte for the terminator: "é" encodes to 2 bytes, so 3 are
            // allocated.
            var pNativeData = Marshal.AllocHGlobal(utf8EncodedString.Length + 1);

            Marshal.Copy(utf8EncodedString, 0, pNativeData, utf8EncodedString.Length);
            Marshal.WriteByte(pNativeData + utf8EncodedString.Length, 0);
            allocatedBuffers.TryAdd(pNativeData, true);

            return pNativeData;
        }

        public object MarshalNativeToManaged(IntPtr nativeUtf8String)
        {
            var strLen = 0;
            // Scans up to the first zero byte; the terminator itself is not copied.
            while (Marshal.ReadByte(nativeUtf8String, strLen) != 0)
                ++strLen;

            var utf8EncodedString = new byte[strLen];
            Marshal.Copy(nativeUtf8String, utf8EncodedString, 0, utf8EncodedString.Length);
            return Encoding.UTF8.GetString(utf8EncodedString);
        }

        public void CleanUpNativeData(IntPtr nativeUtf8String)
        {
            if (allocatedBuffers.TryRemove(nativeUtf8String, out _))
            {
                Marshal.FreeHGlobal(nativeUtf8String);
            }
        }

        public void CleanUpManagedData(object managedString)
        {
            // Nothing to do.
        }

        public int GetNativeDataSize()
        {
            // Returning -1 tells the runtime that the managed type is not a fixed-size value type.
            return -1;
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (instance == null)
                instance = new Utf8Marshaler();

            return instance;
        }
    }
}
