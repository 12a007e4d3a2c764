/*
 * Reasons authorization was refused, numbered from 0 in declaration order.
 */
namespace SharedAddin.Entity
{
    public enum UNAUTHORIZED_STATE : int
    {
        BAD_CREDENTIALS,
        CREDENTIALS_EXPIRED,
        CREDENTIALS_NOT_PROVIDED,
        ACCOUNT_DISABLED,
        ACCOUNT_LOCKED
    }
}
