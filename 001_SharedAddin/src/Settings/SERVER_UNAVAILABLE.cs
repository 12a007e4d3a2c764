/*
 * Choices for when the server is unavailable; QUEUE is 0 and therefore the default.
 */
namespace SharedAddin.Settings
{
    public enum SERVER_UNAVAILABLE : int
    {
        QUEUE,
        SEND,
        PROMPT
    }
}
