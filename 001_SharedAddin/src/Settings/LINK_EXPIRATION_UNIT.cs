/*
 * Time units for a link expiry, from MINUTES (0) to YEARS (5).
 */
namespace SharedAddin.Settings;
public enum LINK_EXPIRATION_UNIT : int
{
    MINUTES,
    HOURS,
    DAYS,
    WEEKS,
    MONTHS,
    YEARS
}
