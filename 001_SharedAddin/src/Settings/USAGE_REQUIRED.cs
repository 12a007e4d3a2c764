/*
 * Usage requirement setting: AlWAYS is 0, DONT_REQUIRE 1, BASED_ON_POLICY 2.
 */
namespace SharedAddin.Settings
{
    public enum USAGE_REQUIRED : int
    {
        AlWAYS,
        DONT_REQUIRE,
        BASED_ON_POLICY
    }
}
