/*
 * Two ways to sign in: WINDOWS is 0 and MANUAL is 1.
 */
namespace SharedAddin.Settings
{
    public enum LOGIN_TYPE : int
    {
        WINDOWS,
        MANUAL
    }
}
