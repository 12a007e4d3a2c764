/*
 * Outlook versions keyed by major version number; 13 is absent, and 0 means unknown.
 */
namespace SharedAddin.Entity
{
    public enum OUTLOOK_VERSION : int
    {
        UNKNOWN_VERSION = 0,
        OUTLOOK_2003 = 11,
        OUTLOOK_2007 = 12,
        OUTLOOK_2010 = 14,
        OUTLOOK_2013 = 15,
        OUTLOOK_2016 = 16
    }
}
