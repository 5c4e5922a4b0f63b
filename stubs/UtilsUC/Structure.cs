// Stand-in for UtilsUC.Structure of the maker's utility library (used by 017 Keypad and 021
// DASObjects). It marshals [StructLayout(Sequential, Pack = 1)] structs to and from bytes with
// Marshal.StructureToPtr / PtrToStructure. Multi-byte fields are in Modbus (big-endian) byte order
// on the byte side, as the drive sends them. DeserializeStruct throws ArgumentException when the
// buffer holds fewer bytes than the struct from the offset on.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UtilsUC
{
    public static class Structure
    {
        public static byte[] SerializeStruct<T>(T value) where T : struct
        {
            byte[] buffer = new byte[Marshal.SizeOf(typeof(T))];
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            SwapFields(typeof(T), buffer, 0);
            return buffer;
        }

        public static T DeserializeStruct<T>(byte[] buffer) where T : struct
        {
            return DeserializeStruct<T>(buffer, 0);
        }

        public static T DeserializeStruct<T>(byte[] buffer, int offset) where T : struct
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            int size = Marshal.SizeOf(typeof(T));
            if (offset < 0 || buffer.Length - offset < size)
                throw new ArgumentException("Buffer too short for " + typeof(T).Name + ": " + size + " bytes needed at offset " + offset + ", " + buffer.Length + " in buffer");

            byte[] copy = new byte[size];
            Buffer.BlockCopy(buffer, offset, copy, 0, size);
            SwapFields(typeof(T), copy, 0);
            GCHandle handle = GCHandle.Alloc(copy, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Reverses the bytes of every multi-byte field (nested structs and fixed arrays included),
        /// turning the native little-endian layout into big-endian and back.
        /// </summary>
        private static void SwapFields(Type type, byte[] data, int baseOffset)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                int offset = baseOffset + Marshal.OffsetOf(type, field.Name).ToInt32();
                Type fieldType = field.FieldType;
                if (fieldType.IsArray)
                {
                    MarshalAsAttribute marshalAs = field.GetCustomAttribute<MarshalAsAttribute>();
                    Type elementType = fieldType.GetElementType();
                    if (marshalAs == null || marshalAs.Value != UnmanagedType.ByValArray)
                        continue;
                    int elementSize = Marshal.SizeOf(elementType.IsEnum ? Enum.GetUnderlyingType(elementType) : elementType);
                    for (int i = 0; i < marshalAs.SizeConst; i++)
                        SwapValue(elementType, data, offset + i * elementSize);
                }
                else
                {
                    SwapValue(fieldType, data, offset);
                }
            }
        }

        private static void SwapValue(Type type, byte[] data, int offset)
        {
            if (type.IsEnum)
                type = Enum.GetUnderlyingType(type);
            if (type.IsPrimitive)
            {
                int size = Marshal.SizeOf(type);
                if (size > 1)
                    Array.Reverse(data, offset, size);
            }
            else if (type.IsValueType)
            {
                SwapFields(type, data, offset);
            }
        }
    }
}
