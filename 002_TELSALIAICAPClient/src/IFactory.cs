/*
 * Declares a factory that hands out an ICAP client and a settings object.
 */
namespace TELSALIA.ICAP.Client {
    public interface IFactory {
        IICAPClient CreateClient();

        IICAPSettings CreateSettings();
    }
}
