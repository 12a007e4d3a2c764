using System;
using System.Globalization;
using System.Threading;

namespace SharedAddin.Util
{
    internal static class UIUtils
    {
        /// <summary>
        /// Runs pAction, typically a form's InitializeComponent, with the thread's UI culture set
        /// to the language of the add-in's resources, so the form loads its localized resources.
        /// That is Outlook's UI language once Addin.SetAssembliesResourcesLanguage has set it; until
        /// then the thread's own culture is kept. The thread's culture is restored afterwards.
        /// </summary>
        public static void SetUICultureBeforeExecute(Action pAction)
        {
            CultureInfo resourcesCulture = Resources.Addin.Culture;
            CultureInfo threadCulture = Thread.CurrentThread.CurrentUICulture;

            if (resourcesCulture != null)
            {
                Thread.CurrentThread.CurrentUICulture = resourcesCulture;
            }

            try
            {
                pAction();
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = threadCulture;
            }
        }
    }
}
