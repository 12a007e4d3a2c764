/*
 * Flags for RegNotifyChangeKeyValue that combine with |; for example, Key | Value is 5.
 */
using System;
namespace SharedAddin.Settings
{
    [Flags]
    public enum RegChangeNotifyFilter : int
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }
}
