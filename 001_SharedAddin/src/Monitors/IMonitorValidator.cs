/*
 * Contract letting a monitor report whether its configuration is valid.
 */
namespace SharedAddin.Monitors
{
    public interface IMonitorValidator
    {
        bool ValidConfiguration();
    }
}
