/*
 * Defines a COM-visible value type holding an object identifier, a three-int ambient value and a
 * transparency float.
 */
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace MelviDor
{
    [Guid("95078F3F-D333-4033-8A91-2C5E52063FFA")]
    [ComVisible(true)]
    public struct IFlickerObject
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string objID;
        /// <summary>
        /// Marshalled inline as exactly three ints.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] Fambient;
        public float Transparency;

    }
}
