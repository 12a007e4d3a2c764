/*
 * Package processing states with implicit values from PENDING_PACKAGE_CREATION (0) to
 * PENDING_FILE_PERSISTENCE (7), so reordering members renumbers them.
 */
namespace SharedAddin.Entity
{
    public enum PACKAGE_STATE : int
    {
        PENDING_PACKAGE_CREATION,
        PENDING_PACKAGE_UPLOAD,
        PENDING_EMAIL_DELIVERY,
        PACKAGE_UNRECOVERABLE,
        TRANSFERRING_PACKAGE,
        VERIFYING_FILE_DIGEST,
        CALCULATING_FILE_DIGEST,
        PENDING_FILE_PERSISTENCE
    }
}
