/*
 * File size units in ascending order, from KB (0) to ZB (6).
 */
namespace SharedAddin.Settings;
public enum FILE_SIZE_UNIT : int
{
    KB,
    MB,
    GB,
    TB,
    PB,
    EB,
    ZB
}
