// Stand-in for OWIN's Owin.IAppBuilder (package Owin), which the package registry here does not serve.
// Only what the service's Startup and this stand-in use.
namespace Owin
{
    using System.Collections.Generic;

    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }
}
