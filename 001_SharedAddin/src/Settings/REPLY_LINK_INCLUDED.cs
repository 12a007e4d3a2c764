/*
 * Reply-link inclusion setting; NOT_SET is 0, so a default value reads as unset.
 */
namespace SharedAddin.Settings
{
    public enum REPLY_LINK_INCLUDED : int
    {
        NOT_SET,
        ALWAYS,
        WHEN_MANAGED,
        DONT_INCLUDE
    }
}
