/*
 * Yes/no send-secure setting; NO is 0 and therefore the default.
 */
namespace SharedAddin.Settings
{
    public enum SEND_SECURE : int
    {
        NO,
        YES
    }
}
