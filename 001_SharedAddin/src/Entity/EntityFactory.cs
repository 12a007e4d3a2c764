using System;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.GUI;
using SharedAddin.Log;
using SharedAddin.Monitors;
using SharedAddin.Extensions;
using SharedAddin.Processors;
using SharedAddin.Upload;
using _Application = Microsoft.Office.Interop.Outlook.Application;

namespace SharedAddin.Entity
{
    /// <summary>
    ///     Entity factory loading the correct instance of the specified type for the Outlook version detected.
    ///     <para />
    ///     For Outlook 2007 various classes specific to Outlook 2007 Addins are referenced.
    ///     <para />
    ///     For Outlook 2010 and higher, classes specific to Outlook 2010 Addins are referenced and the appropriate objects
    ///     returned and classes specific to Outlook 2007 Addins are excluded.
    /// </summary>
    internal static class EntityFactory
    {
        #region Assembly Names

        /// <summary>
        ///     Name of the assembly which contains classes specific to Outlook 2010 Addins
        /// </summary>
        private const string OUTLOOK_2010_ADDIN_ASSEMBLY_NAME = @"MailExpressOutlook2010Addin";

        /// <summary>
        ///     Name of the assembly which contains classes specific to Outlook 2007 Addins
        /// </summary>
        private const string OUTLOOK_2007_ADDIN_ASSEMBLY_NAME = @"MailExpressOutlook2007Addin";

        /// <summary>
        ///     Name of the assembly which contains shared ribbon interface classes
        /// </summary>
        private const string SHARED_RIBBON_INTERFACE_ASSEMBLY_NAME = @"SharedRibbonInterface";

        #endregion

        #region Class Names

        /// <summary>
        ///     Name of the class containing methods to determine whether an attachment is unsafe or not
        /// </summary>
        private const string UNSAFE_ATTACHMENT_CHECK_CLASS_NAME = @"Entity.UnsafeAttachmentCheck";

        /// <summary>
        ///     Name of the class containing the MonitorValidator instance
        /// </summary>
        private const string MONITOR_VALIDATOR_CLASS_NAME = @"Monitors.MonitorValidator";

        /// <summary>
        ///     Name of the class containing the Send using account name
        /// </summary>
        private const string SEND_USING_ACCOUNT_CLASS_NAME = @"Entity.SendUsingAccount";

        /// <summary>
        ///     Name of the class containing the Inspector instance
        /// </summary>
        private const string OUTLOOK_INSPECTOR_CLASS_NAME = @"Entity.OutlookInspector";

        /// <summary>
        ///     Name of the class containing the SecurityManager instance
        /// </summary>
        private const string SECURITY_MANAGER_CLASS_NAME = @"Entity.SecurityManager";

        /// <summary>
        ///     Name of the class containing the RecipientInfo instance
        /// </summary>
        private const string RECIPIENT_INFO_CLASS_NAME = @"Entity.RecipientInfo";

        /// <summary>
        ///     Name of the class containing the RibbonInvalidator instance
        /// </summary>
        private const string RIBBON_INVALIDATOR_CLASS_NAME = @"GUI.RibbonInvalidator";

        /// <summary>
        ///     Name of the class containing the ExchangeState instance
        /// </summary>
        private const string EXCHANGE_STATE_CLASS_NAME = @"Entity.ExchangeState";

        /// <summary>
        ///     Name of the class containing the FolderManager instance
        /// </summary>
        private const string FOLDER_MANAGER_CLASS_NAME = @"Entity.FolderManager";

        /// <summary>
        ///     Name of the class containing the Property Accessor methods
        /// </summary>
        private const string PROPERTY_ACCESSOR = @"Entity.PropertyAccessor";

        /// <summary>
        ///     Name of the class containing the Properties instance
        /// </summary>
        private const string PROPERTIES_CLASS_NAME = @"Entity.Properties";

        /// <summary>
        ///     Name of the class containing the Sender instance
        /// </summary>
        private const string SENDER_CLASS_NAME = @"Entity.Sender";

        #endregion

        #region Constructors

        /// <summary>
        ///     Static constructor
        /// </summary>
        static EntityFactory()
        {
            try
            {
                // Only one version specific assembly is loaded: 14 and above gets the 2010
                // assembly, 12 gets the 2007 one, and anything else gets neither. Factory methods
                // that reach a missing assembly end up returning null.
                if (Addin.OutlookMajorVersion >= 14)
                {
                    _assemblyOutlook2010Addin = System.Reflection.Assembly.Load(OUTLOOK_2010_ADDIN_ASSEMBLY_NAME);
                }
                else if (Addin.OutlookMajorVersion == 12)
                {
                    _assemblyOutlook2007Addin = System.Reflection.Assembly.Load(OUTLOOK_2007_ADDIN_ASSEMBLY_NAME);
                }

                // The shared ribbon interface assembly is needed for 12 and above, so for 14 it is
                // loaded alongside the 2010 assembly.
                if (Addin.OutlookMajorVersion >= 12)
                {
                    _assemblySharedRibbonInterface = System.Reflection.Assembly.Load(SHARED_RIBBON_INTERFACE_ASSEMBLY_NAME);
                }
            }
            catch (System.Exception e)
            {
                // A load failure is logged and swallowed so that the type initializer never
                // throws; a type initialization exception would make every later call to this
                // factory fail. The affected assembly field stays null instead.
                Logger.Log.Fatal(@"Using reflection to load an addin assembly", e);
            }
        }

        #endregion

        #region Factory Methods

        #region Sender

        /// <summary>
        ///     Method to create a Sender constructed with the specified MailItem based on the running Outlook version.
        /// </summary>
        /// <param name="pMailItem">MailItem instance</param>
        /// <param name="pEmail">Email that the MailItem with attachments will be based on</param>
        /// <returns></returns>
        public static Sender Sender(MailItem pMailItem, Email pEmail)
        {
            Sender sender = null;

            // Version 14 and above get a subclass from the 2010 assembly built with the same two
            // arguments. If reflection fails, the "as" cast yields null rather than falling back
            // to the base Sender.
            if (Addin.OutlookMajorVersion >= 14)
            {
                // The order of the arguments must match a constructor of the reflected type, or
                // Activator cannot find one and InstantiateType returns null.
                object[] args = {pMailItem, pEmail};
                sender = InstantiateOutlook2010Type(SENDER_CLASS_NAME, args) as Sender;
            }
            else
            {
                sender = new Sender(pMailItem, pEmail);
            }

            return sender;
        }

        #endregion

        #region FolderManager

        /// <summary>
        ///     Method to create a FolderManager based on the running Outlook version.
        /// </summary>
        /// <returns></returns>
        public static IFolderManager FolderManager()
        {
            IFolderManager folderManager = null;

            if (Addin.OutlookMajorVersion >= 14)
            {
                folderManager = InstantiateOutlook2010Type(FOLDER_MANAGER_CLASS_NAME, null) as
                    IFolderManager;
            }
            else
            {
                folderManager = new FolderManager();
            }

            return folderManager;
        }

        #endregion

        #region ExchangeState

        /// <summary>
        ///     Method to create a ExchangeState based on the running Outlook version.
        /// </summary>
        /// <returns></returns>
        public static AbstractExchangeState ExchangeState()
        {
            AbstractExchangeState exchangeState = null;

            if (Addin.OutlookMajorVersion >= 14)
            {
                exchangeState = InstantiateOutlook2010Type(EXCHANGE_STATE_CLASS_NAME, null) as
                    AbstractExchangeState;
            }
            else
            {
                exchangeState = new ExchangeState();
            }

            return exchangeState;
        }

        #endregion

        #region RecipientInfo

        /// <summary>
        ///     Method to create a RecipientInfo based on the running Outlook version.
        /// </summary>
        /// <returns></returns>
        public static IRecipientInfo RecipientInfo()
        {
            IRecipientInfo recipientInfo = null;

            if (Addin.OutlookMajorVersion >= 14)
            {
                recipientInfo = InstantiateOutlook2010Type(RECIPIENT_INFO_CLASS_NAME, null) as
                    IRecipientInfo;
            }
            else
            {
                recipientInfo = new RecipientInfo();
            }

            return recipientInfo;
        }

        #endregion

        #region Theme

        /// <summary>
        ///     Method to create a Theme based on the running Outlook version.
        /// </summary>
        /// <param name="pControl">Control on which to base visual characteristics</param>
        /// <returns></returns>
        public static AbstractTheme Theme(System.Windows.Forms.Control pControl)
        {
            AbstractTheme theme = null;

            // Every major version at or above 16 uses the 2016 theme. Any version below 12,
            // including -1 from an unparsable version string, falls back to the 2003 theme.
            if (Addin.OutlookMajorVersion >= 16)
            {
                theme = new Outlook2016Theme(pControl);
            }
            else if (Addin.OutlookMajorVersion == 15)
            {
                theme = new Outlook2013Theme(pControl);
            }
            else if (Addin.OutlookMajorVersion == 14)
            {
                theme = new Outlook2010Theme(pControl);
            }
            else if (Addin.OutlookMajorVersion == 12)
            {
                theme = new Outlook2007Theme(pControl);
            }
            else
            {
                theme = new Outlook2003Theme(pControl);
            }

            return theme;
        }

        #endregion

        #region PrimaryCommandBar

        /// <summary>
        ///     Method to create a PrimaryCommandBar based on the running Outlook version.
        /// </summary>
        /// <returns></returns>
        public static PrimaryCommandBar PrimaryCommandBar()
        {
            PrimaryCommandBar primaryCommandBar = null;

            // The primary command bar is only for for versions 2003 and 2007 of Outlook since the ribbon is available for Outlook 2010 and above
            using(var explorersWrapper = (Addin.Application.Explorers).WithComCleanup())
            { 

            // The explorer count matters because a command bar needs an open explorer window; with
            // none, for example when Outlook is started for automation, this returns null.
            if (Addin.OutlookMajorVersion <= 12 &&
                explorersWrapper.Resource.Count > 0)
            {
                primaryCommandBar = new PrimaryCommandBar();
            }
                }
            return primaryCommandBar;
        }

        #endregion

        #region GlobalProgressMeter

        /// <summary>
        ///     Method to create a GlobalProgressMeter based on the running Outlook version.
        /// </summary>
        /// <param name="pPackageBytesTally">Byte tally for all packages uploaded within a given session</param>
        /// <returns></returns>
        public static AbstractGlobalProgressMeter GlobalProgressMeter(PackageBytesTally pPackageBytesTally)
        {
            AbstractGlobalProgressMeter abstractGlobalProgressMeter = null;

            if (Addin.OutlookMajorVersion >= 14)
            {
                abstractGlobalProgressMeter = new Outlook2010GlobalProgressMeter(pPackageBytesTally);
            }
            else if (Addin.OutlookMajorVersion == 12)
            {
                abstractGlobalProgressMeter = new Outlook2007GlobalProgressMeter(pPackageBytesTally);
            }
            else
            {
                abstractGlobalProgressMeter = new Outlook2003GlobalProgressMeter(pPackageBytesTally);
            }

            return abstractGlobalProgressMeter;
        }

        #endregion

        #region SentItemMonitor[]

        /// <summary>
        ///     Method to create SentItemMonitors based on the running Outlook version.
        /// </summary>
        /// <returns></returns>
        public static SentItemMonitor[] SentItemMonitors()
        {
            // Each call builds a new folder manager. The result has one monitor per sent mail
            // folder, possibly across several stores; it may be an empty array but never null, as
            // long as the folder manager returns an array.
            IFolderManager folderManager = FolderManager();
            MAPIFolder[] sentItemFolders = folderManager.GetAllFoldersOfType(OlDefaultFolders.olFolderSentMail);
            SentItemMonitor[] sentItemMonitors = new SentItemMonitor[sentItemFolders.Length];

            for (int sentItemCount = 0; sentItemCount < sentItemFolders.Length; sentItemCount++)
            {
                sentItemMonitors[sentItemCount] = new SentItemMonitor(sentItemFolders[sentItemCount]);
            } // for each SentItemMonitor

            return sentItemMonitors;
        }

        #endregion

        #region OutboxMonitor[]

        /// <summary>
        ///     Method to create a OutboxMonitors based on the running Outlook version.
        /// </summary>
        /// <returns></returns>
        public static OutboxMonitor[] OutboxMonitors(Preprocessor pPreprocessor, AbstractExchangeState pExchangeState)
        {
            IFolderManager folderManager = FolderManager();
            // These are Outbox folders, one per store that has one. Every monitor shares the same
            // preprocessor and exchange state instances.
            MAPIFolder[] outboxFolders = folderManager.GetAllFoldersOfType(OlDefaultFolders.olFolderOutbox);
            OutboxMonitor[] outboxMonitors = new OutboxMonitor[outboxFolders.Length];

            for (int outboxCount = 0; outboxCount < outboxFolders.Length; outboxCount++)
            {
                outboxMonitors[outboxCount] = new OutboxMonitor(outboxFolders[outboxCount],
                    pPreprocessor, pExchangeState);
            } // for each OutboxMonitor

            return outboxMonitors;
        }

        #endregion

        #region IMonitorValidator

        /// <summary>
        ///     Method to create a MonitorValidator based on the running Outlook version.
        /// </summary>
        /// <returns></returns>
        public static IMonitorValidator MonitorValidator(OutboxMonitor[] pOutboxMonitors,
            SentItemMonitor[] pSentItemMonitors)
        {
            IMonitorValidator monitorValidator = null;

            // Below version 14 no validator exists and null is returned, so callers must check for
            // null before use.
            if (Addin.OutlookMajorVersion >= 14)
            {
                object[] args = {pOutboxMonitors, pSentItemMonitors};
                monitorValidator = InstantiateOutlook2010Type(MONITOR_VALIDATOR_CLASS_NAME, args) as
                    IMonitorValidator;
            }

            return monitorValidator;
        }

        #endregion

        #region IRibbonInvalidator

        /// <summary>
        ///     Method to create a IRibbonInvalidator based on the running Outlook version.
        /// </summary>
        /// <returns></returns>
        public static IRibbonInvalidator RibbonInvalidator()
        {
            IRibbonInvalidator ribbonInvalidator = null;

            // There is no ribbon below version 12, so null is returned there. The 2007 and 2010
            // assemblies each supply their own class under the same relative name.
            if (Addin.OutlookMajorVersion >= 14)
            {
                ribbonInvalidator = InstantiateOutlook2010Type(RIBBON_INVALIDATOR_CLASS_NAME, null) as
                    IRibbonInvalidator;
            }
            else if (Addin.OutlookMajorVersion == 12)
            {
                ribbonInvalidator = InstantiateOutlook2007Type(RIBBON_INVALIDATOR_CLASS_NAME, null) as
                    IRibbonInvalidator;
            }

            return ribbonInvalidator;
        }

        #endregion

        #region IUnsafeAttachmentCheck

        /// <summary>
        ///     Method to create a IUnsafeAttachmentCheck based on the running Outlook version.
        /// </summary>
        /// <returns></returns>
        public static IUnsafeAttachmentCheck UnsafeAttachmentCheck()
        {
            IUnsafeAttachmentCheck unsafeAttachmentCheck = null;

            // Version 12 and above use the shared ribbon interface implementation, and older
            // versions use the local class. If reflection fails at 12 or above, the result is
            // null, not the local fallback.
            if (Addin.OutlookMajorVersion >= 12)
            {
                unsafeAttachmentCheck = InstantiateSharedRibbonInterfaceType(UNSAFE_ATTACHMENT_CHECK_CLASS_NAME,
                    null) as IUnsafeAttachmentCheck;
            }
            else
            {
                unsafeAttachmentCheck = new UnsafeAttachmentCheck();
            }

            return unsafeAttachmentCheck;
        }

        #endregion

        #region SendUsingAccount

        /// <summary>
        ///     Method to create a SendUsingAccount based on the running Outlook version. This class is only valid for Outlook
        ///     2007 and above.
        /// </summary>
        /// <returns></returns>
        public static AbstractSendUsingAccount SendUsingAccount(MailItem pMailItem)
        {
            AbstractSendUsingAccount abstractSendUsingAccount = null;

            // Sending accounts are only handled from version 12 onward; older versions always get
            // null.
            if (Addin.OutlookMajorVersion >= 12)
            {
                object[] args = {pMailItem};
                abstractSendUsingAccount = InstantiateSharedRibbonInterfaceType(SEND_USING_ACCOUNT_CLASS_NAME,
                    args) as AbstractSendUsingAccount;
            }

            return abstractSendUsingAccount;
        }

        #endregion

        #region SecurityManager

        /// <summary>
        ///     Method to create a SecurityManager based on the running Outlook version.
        /// </summary>
        /// <returns></returns>
        public static SecurityManager SecurityManager()
        {
            SecurityManager securityManager = null;

            if (Addin.OutlookMajorVersion >= 14)
            {
                securityManager = InstantiateOutlook2010Type(SECURITY_MANAGER_CLASS_NAME, null) as
                    SecurityManager;
            }
            else
            {
                securityManager = new SecurityManager();
            }

            return securityManager;
        }

        #endregion

        #region PropertyAccessor

        /// <summary>
        ///     Method to create a IPropertyAccessor based on the running Outlook version.
        /// </summary>
        /// <returns></returns>
        public static IPropertyAccessor PropertyAccessor()
        {
            IPropertyAccessor propertyAccessor = null;

            // Version 12 and above get the shared ribbon interface implementation; older versions
            // always get null.
            if (Addin.OutlookMajorVersion >= 12)
            {
                propertyAccessor = InstantiateSharedRibbonInterfaceType(PROPERTY_ACCESSOR, null) as
                    IPropertyAccessor;
            }

            return propertyAccessor;
        }

        #endregion

        #region OutlookInspector

        /// <summary>
        ///     Method to create a OutlookInspector based on the running Outlook version.
        /// </summary>
        /// <param name="pInspector">
        ///     An <see cref="Microsoft.Office.Interop.Outlook.Inspector" /> instance associated with the active
        ///     window.
        /// </param>
        /// <returns></returns>
        public static OutlookInspector OutlookInspector(Inspector pInspector)
        {
            OutlookInspector outlookInspector = null;

            // Here the local class serves versions below 12, while version 12 and above use the
            // reflected type from the shared ribbon interface assembly.
            if (Addin.OutlookMajorVersion >= 12)
            {
                object[] args = {pInspector};
                outlookInspector = InstantiateSharedRibbonInterfaceType(OUTLOOK_INSPECTOR_CLASS_NAME, args) as
                    OutlookInspector;
            }
            else
            {
                outlookInspector = new OutlookInspector(pInspector);
            }

            return outlookInspector;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Method to create a Properties based on the running Outlook version.
        /// </summary>
        /// <param name="pMailItem">MailItem instance</param>
        /// <param name="pEmail">Email that the MailItem with attachments will be based on</param>
        /// <returns></returns>
        public static Properties Properties(MailItem pMailItem, Email pEmail)
        {
            Properties properties = null;

            if (Addin.OutlookMajorVersion >= 12)
            {
                object[] args = {pMailItem, pEmail};
                properties = InstantiateSharedRibbonInterfaceType(PROPERTIES_CLASS_NAME, args) as
                    Properties;
            }
            else
            {
                properties = new Properties(pMailItem, pEmail);
            }

            return properties;
        }

        #endregion

        #endregion

        #region Common Methods

        /// <summary>
        ///     Instantiates a type from the Outlook 2010 version specific assembly using reflection
        /// </summary>
        /// <param name="pClassName">Name of the class to instantiate</param>
        /// <param name="pArgs">Arguments used to create the object instance</param>
        /// <returns>An instance of the specified class</returns>
        private static object InstantiateOutlook2010Type(string pClassName, object[] pArgs)
        {
            return InstantiateType(_assemblyOutlook2010Addin, OUTLOOK_2010_ADDIN_ASSEMBLY_NAME, pClassName, pArgs);
        }

        /// <summary>
        ///     Instantiates a type from the Outlook 2007 version specific assembly using reflection
        /// </summary>
        /// <param name="pClassName">Name of the class to instantiate</param>
        /// <param name="pArgs">Arguments used to create the object instance</param>
        /// <returns>An instance of the specified class</returns>
        private static object InstantiateOutlook2007Type(string pClassName, object[] pArgs)
        {
            return InstantiateType(_assemblyOutlook2007Addin, OUTLOOK_2007_ADDIN_ASSEMBLY_NAME, pClassName, pArgs);
        }

        /// <summary>
        ///     Instantiates a type from the shared ribbon interface assembly using reflection
        /// </summary>
        /// <param name="pClassName">Name of the class to instantiate</param>
        /// <param name="pArgs">Arguments used to create the object instance</param>
        /// <returns>An instance of the specified class</returns>
        private static object InstantiateSharedRibbonInterfaceType(string pClassName, object[] pArgs)
        {
            return InstantiateType(_assemblySharedRibbonInterface, SHARED_RIBBON_INTERFACE_ASSEMBLY_NAME, pClassName,
                pArgs);
        }

        /// <summary>
        ///     Instantiates a type in the specified class within the specified assembly using reflection
        /// </summary>
        /// <param name="pAssembly">Assembly containing the class</param>
        /// <param name="pAssemblyName">Name of the assembly containing the class</param>
        /// <param name="pClassName">Name of the class to instantiate</param>
        /// <param name="pArgs">Arguments used to create the object instance</param>
        /// <returns>An instance of the specified class</returns>
        private static object InstantiateType(System.Reflection.Assembly pAssembly, string pAssemblyName, string pClassName,
            object[] pArgs)
        {
            try
            {
                // Must specify the full class name so include the assembly name as the beginning of the specified class name
                Type type = pAssembly.GetType($@"{pAssemblyName}.{pClassName}");

                // A null pArgs selects the parameterless constructor. If the assembly was never
                // loaded, or the type is not found, the resulting exception is caught below.
                return Activator.CreateInstance(type, pArgs);
            }
            catch (System.Exception e)
            {
                // All failures are logged and reduced to a null return, so every factory method
                // can hand back null.
                Logger.Log.Fatal(
                    @"Instantiating Outlook version specific type", e);
            }

            return null;
        }

        #endregion

        #region Data Members

        private static System.Reflection.Assembly _assemblyOutlook2010Addin;
        private static System.Reflection.Assembly _assemblyOutlook2007Addin;

        private static System.Reflection.Assembly _assemblySharedRibbonInterface;

        #endregion
    }
}
