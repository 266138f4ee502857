/*
 * Defines a COM-visible value type describing an object's display settings, with two string fields
 * passed as BSTRs and two three-int colour arrays.
 */
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace MelviDor
{
    [Guid("33F33ED0-1251-4007-966E-810073D257A2")]
    [ComVisible(true)]
    public struct IObjectCMD
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string description;
        public float transparency;
        /// <summary>
        /// Crosses the COM boundary as an unsigned 32-bit integer, not a boolean.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public int visible;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] ambient;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] specular;
        [MarshalAs(UnmanagedType.BStr)]
        public string objID;
    }
}
