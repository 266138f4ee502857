/*
 * Allocates, fills, reads back, resizes and frees unmanaged HGlobal buffers that hold arrays of
 * structs. MarshallArray copies a managed array into a zeroed buffer, and ReadBackArray copies the
 * elements out again. The caller must release each pointer with Free. Element stride is always
 * Marshal.SizeOf of T.
 */
using System;
using System.Runtime.InteropServices;

namespace MelviDor
{
    internal static class UHelper
    {
        public unsafe static void* New<T>(int elementCount) where T : struct
        {
            // Memory is not cleared, and the byte count is size times count, so a 4-byte T with 10
            // elements allocates 40 bytes.
            return Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)) * elementCount).ToPointer();
        }

        public static unsafe void ReadBackArray<T>(IntPtr pointer, T[] array) where T : struct
        {
            byte* ptr = (byte*)pointer.ToPointer();
            for (int i = 0; i < array.Length; i++)
            {
                // The pointer must hold at least array.Length elements, and nothing checks the
                // buffer size.
                array[i] = (T)Marshal.PtrToStructure((IntPtr)ptr, typeof(T));
                ptr += Marshal.SizeOf(typeof(T));
            }
        }

        public static unsafe IntPtr MarshallArray<T>(T[] array) where T : struct
        {
            void* buffer = UHelper.NewAndInit<T>(array.Length);

            byte* ptr = (byte*)buffer;
            for (int i = 0; i < array.Length; i++)
            {
                Marshal.StructureToPtr(array[i], (IntPtr)ptr, true);
                ptr += Marshal.SizeOf(typeof(T));
            }

            return (IntPtr)buffer;
        }

        public static unsafe void* NewAndInit<T>(int elementCount) where T : struct
        {
            int allocatedMemSize = Marshal.SizeOf(typeof(T)) * elementCount;
            byte* ptr = (byte*)Marshal.AllocHGlobal(allocatedMemSize).ToPointer();
            for (int i = 0; i < allocatedMemSize; i++)
                ptr[i] = 0;
            return ptr;
        }

        public static void Free(IntPtr pointerToUnmanagedMemory)
        {
            Marshal.FreeHGlobal(pointerToUnmanagedMemory);
        }

        public static unsafe void* Resize<T>(void* oldPointer, int newElementCount) where T : struct
        {
            // The old pointer becomes invalid, so only the returned one may be used or freed.
            return Marshal.ReAllocHGlobal(new IntPtr(oldPointer), new IntPtr(Marshal.SizeOf(typeof(T)) * newElementCount)).ToPointer();
        }

    }

}
