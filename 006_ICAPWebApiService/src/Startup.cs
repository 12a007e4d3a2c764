/*
 * Builds the Web API pipeline that ICAPService hosts: attribute routes serve the icap/v1
 * endpoints, and a conventional icap/{controller}/{id} route is added beside them.
 */
namespace ICAPWebApiService
{
    using ICAPWebApiService.API;
    using Microsoft.Owin.Hosting;
    using Owin;
    using System;
    using System.Web.Http;

    public class Startup
    {
        Type ICAPControllerType = typeof(ICAPController);
        
        public void Configuration(IAppBuilder pAppBuilder)
        {
            HttpConfiguration config = new HttpConfiguration();
            // Without this call the Route and RoutePrefix attributes on ICAPController are ignored
            // and its endpoints are not mapped.
            config.MapHttpAttributeRoutes();
          
            config.Routes.MapHttpRoute(
                 name: "DefaultApi",
                 routeTemplate: "icap" + "/{controller}/{id}",
                 defaults: new { id = RouteParameter.Optional }
             );

            pAppBuilder.UseWebApi(config);
        }
    }
}
