/*
 * Runs as a Windows service that self-hosts the Web API in-process. OnStart starts an OWIN host
 * configured by Startup at the base address and keeps its handle, and OnStop disposes that handle
 * to stop listening.
 */
namespace ICAPWebApiService
{
    using ICAPWebApiService.API;
    using Microsoft.Owin.Hosting;
    using Owin;
    using System;
    using System.ServiceProcess;
    using System.Web.Http;
    using System.ComponentModel;

    public class ICAPService : ServiceBase
    {
        public string baseAddress = "http://localhost:9000/";

        private IDisposable _server = null;

        private IContainer components = null;

        public ICAPService()
        {
            this.InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Startup.Configuration runs here to build the routes; the returned handle is the only
            // way to stop the listener.
            _server = WebApp.Start<Startup>(baseAddress);
        }

        protected override void OnStop()
        {
            // The handle is null if OnStart never ran or WebApp.Start threw.
            if (_server != null)
            {
                _server.Dispose();
            }
            base.OnStop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "Service1";
        }
    }
}
