// Stand-in for Katana's UseWebApi extension (package Microsoft.AspNet.WebApi.Owin), which the package
// registry here does not serve. It hands the Web API configuration to the host (WebApp.Start).
namespace Owin
{
    using System.Web.Http;

    public static class WebApiAppBuilderExtensions
    {
        internal const string ConfigurationKey = "webapi.HttpConfiguration";

        public static IAppBuilder UseWebApi(this IAppBuilder pBuilder, HttpConfiguration pConfiguration)
        {
            pBuilder.Properties[ConfigurationKey] = pConfiguration;
            return pBuilder;
        }
    }
}
