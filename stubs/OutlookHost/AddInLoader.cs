// Stand-in for the VSTO loader inside Outlook: loads an add-in assembly the way VSTO does for the
// Outlook version (2003: the IStartup class; 2010 and later: the AddInBase subclass and its ribbon),
// with the add-in's own folder as the place its assemblies are found.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using OfficeStandIn;

// The tests load an add-in in-process with this loader, as this host loads it.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace OutlookHost
{
    internal class AddInLoader : IRuntimeServiceProvider, IHostItemProvider
    {
        private readonly OutlookApplication _application;
        private readonly TaskPaneList _taskPanes;
        private IStartup _startup;
        private AddInBase _addInBase;

        internal AddInLoader(OutlookApplication pApplication, TaskPaneList pTaskPanes)
        {
            _application = pApplication;
            _taskPanes = pTaskPanes;
        }

        /// <summary>
        /// The ribbon of a 2010-style add-in, or null.
        /// </summary>
        internal IRibbonExtensibility Ribbon { get; private set; }

        internal string AddInTypeName { get; private set; }

        internal TaskPaneList TaskPanes { get { return _taskPanes; } }

        /// <summary>
        /// Loads the add-in and creates it; Start runs its start-up.
        /// </summary>
        internal void Load(string pAssemblyPath)
        {
            var path = Path.GetFullPath(pAssemblyPath);
            var folder = Path.GetDirectoryName(path);
            // Assemblies the add-in loads by name (Assembly.Load) are looked for beside it.
            AppDomain.CurrentDomain.AssemblyResolve += delegate(object pSender, ResolveEventArgs pArgs)
            {
                var candidate = Path.Combine(folder, new AssemblyName(pArgs.Name).Name + ".dll");
                return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
            };
            var assembly = Assembly.LoadFrom(path);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            if (_application.MajorVersion == 11)
            {
                var type = types.FirstOrDefault(t => typeof(IStartup).IsAssignableFrom(t) && t.IsDefined(typeof(StartupObjectAttribute), false));
                if (type == null)
                {
                    throw new InvalidOperationException("no class with IStartup and StartupObjectAttribute in " + path);
                }
                AddInTypeName = type.FullName;
                _startup = (IStartup)Activator.CreateInstance(type, (IRuntimeServiceProvider)this);
            }
            else
            {
                var type = types.FirstOrDefault(t => typeof(AddInBase).IsAssignableFrom(t) && !t.IsAbstract);
                if (type == null)
                {
                    throw new InvalidOperationException("no AddInBase subclass in " + path);
                }
                AddInTypeName = type.FullName;
                _addInBase = (AddInBase)Activator.CreateInstance(type);
                _addInBase.Load(_application, _taskPanes);
                Ribbon = _addInBase.RequestRibbonExtensibility();
            }
        }

        internal void Start()
        {
            if (_startup != null)
            {
                _startup.Initialize();
                _startup.InitializeDataBindings();
                _startup.FinishInitialization();
            }
            else if (_addInBase != null)
            {
                _addInBase.OnStartup();
            }
        }

        internal void Shutdown()
        {
            if (_startup != null)
            {
                _startup.OnShutdown();
            }
            else if (_addInBase != null)
            {
                _addInBase.OnShutdown();
            }
        }

        #region IRuntimeServiceProvider, IHostItemProvider

        /// <summary>
        /// The host items come from here; there is no cached data.
        /// </summary>
        public object GetService(Type pServiceType)
        {
            return pServiceType == typeof(IHostItemProvider) ? this : null;
        }

        public void GetHostObject(string pPrimaryType, string pPrimaryCookie, out object pHostObject)
        {
            if (pPrimaryCookie != "Application")
            {
                throw new ArgumentException("unknown host item " + pPrimaryCookie);
            }
            pHostObject = _application;
        }

        #endregion
    }
}
