/*
 * Bit flags for reasons the add-in is not working; several can be set together, and NONE (0) means
 * none apply.
 */
using System;
namespace SharedAddin.Entity
{
    [Flags]
    public enum ADDIN_STATE : int
    {
        NONE = 0,
        DISCONNECTED = (1 << 0),
        VERSION_MISMATCH = (1 << 1),
        LICENSE_UNAVAILABLE = (1 << 2),
        SERVICES_UNAVAILABLE = (1 << 3),
        IMPROPER_INITIALIZATION = (1 << 4),
        NO_POLICY = (1 << 5),
        /// <summary>
        /// DISABLED is 2+4+8+16+32 = 62, every flag but DISCONNECTED, so a nonzero (state &amp;
        /// DISABLED) means a cause other than disconnection.
        /// </summary>
        DISABLED = VERSION_MISMATCH | LICENSE_UNAVAILABLE | SERVICES_UNAVAILABLE | IMPROPER_INITIALIZATION | NO_POLICY
    }
}
