/*
 * Failure outcomes of service calls, numbered 0 to 6; five of the seven name an exception kind.
 */
namespace SharedAddin.Services
{
    public enum SERVICE_RESULT : int
    {
        VERSION_MISMATCH,
        ABORTED_UPLOAD,
        UPLOAD_EXCEPTION,
        TIMEOUT_EXCEPTION,
        OBJECT_DISPOSED_EXCEPTION,
        FAULT_EXCEPTION,
        COMMUNICATION_EXCEPTION
    }
}
