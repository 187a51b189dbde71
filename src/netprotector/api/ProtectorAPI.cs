/*
 * Declares delegate signatures for calling native functions; results come back through out
 * parameters, and strings are marshaled as null-terminated UTF-16 (LPWStr) with a separate
 * maximum-length argument.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace netprotector.api
{
    #region delegates

    // delegates for dll-methods
    internal delegate void dVoid_NoParams();
    internal delegate void dVoid_BoolParam(out bool b1);
    /// <summary>
    /// The boolean result comes back through out res rather than as a return value.
    /// </summary>
    internal delegate void dBool_StringParam(out bool res,
                                             [MarshalAs(UnmanagedType.LPWStr)] string s1,
                                             int iMaxLength);
    /// <summary>
    /// The StringBuilder is the buffer the native side fills, with iMaxLength passed alongside it.
    /// </summary>
    internal delegate void dVoid_StringBuilderParam([MarshalAs(UnmanagedType.LPWStr)]
                                                    StringBuilder s1, int iMaxLength);
    internal delegate void dVoid_IntParam(out int i1);
    internal delegate void dVoid_2IntParam(out int i1, int i2);
    internal delegate void dVoid_5IntParams(out int i1, out int i2, out int i3,
                                            out int i4, out int i5);

    #endregion
}
