/*
 * Holds one shared set of developer-tool selections: the names of the web service methods, results
 * and exceptions ticked in the form. The form's Apply handler replaces each list, and the hook
 * reads the lists back when it decides whether to inject a result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Contexts;

namespace SharedAddin.GUI.Forms
{
    [Synchronization]
    internal sealed class DeveloperToolSettings : ContextBoundObject
    {
        #region Variables, Properties, Constructor, Destructor

        /// <summary>
        /// This field is volatile so that a thread reading it outside the lock sees the fully built
        /// instance.
        /// </summary>
        private static volatile DeveloperToolSettings _instance;
        private static readonly object _padlock = new object();

        /// <summary>
        /// Each list stays null until Apply runs. Readers go through GetListMemberCount, so null
        /// counts as empty.
        /// </summary>
        public List<string> SelectedWebServiceMethods { get; set; }
        public List<string> SelectedWebServiceResults { get; set; }
        public List<string> SelectedWebServiceExceptions { get; set; }

        public static DeveloperToolSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_padlock)
                    {
                        if (_instance == null)
                        {
                            _instance = new DeveloperToolSettings();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        public static int GetListMemberCount(List<string> list)
        {
            if (list == null)
                return 0;

            return list.Count;
        }
    }
}
