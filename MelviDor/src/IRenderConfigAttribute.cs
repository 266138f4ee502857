/*
 * Defines a COM-visible enumeration whose fifteen members take implicit values from 0 to 14 in
 * declaration order.
 */
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace MelviDor
{
    [Guid("C3BCAD54-7831-4bca-9B1A-A2D7968D1FD3")]
    [ComVisible(true)]
    public enum IRenderConfigAttribute
    {
        /// <summary>
        /// Value 0; each following member is one higher, so reordering changes every later value.
        /// </summary>
        ZERO,
        ONE,
        SRC_COLOR,
        ONE_MINUS_SRC_COLOR,
        DST_COLOR,
        ONE_MINUS_DST_COLOR,
        SRC_APLHA,
        ONE_MINUS_SRC_ALPHA,
        DST_ALPHA,
        ONE_MINUS_DST_ALPHA,
        SRC_ALPHA_SATURATE,
        CONSTANT_COLOR,
        ONE_MINUS_CONSTANT_COLOR,
        CONSTANT_ALPHA,
        ONE_MINUS_CONSTANT_ALPHA
    };
}
