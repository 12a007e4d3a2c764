/*
 * Reads and writes named text user properties on one Outlook mail item. Each instance method
 * releases the COM objects it touches through WithComCleanup. Static methods search a folder for
 * items carrying a named property, using "@SQL=" DASL filters. Each filter is built from a
 * namespace GUID and, for any Outlook version other than 2003, a trailing Unicode string type
 * code; both are chosen from Addin.OutlookMajorVersion. The instance methods are virtual so
 * subclasses can replace them.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using SharedAddin.Log;
using Exception = Microsoft.Office.Interop.Outlook.Exception;

namespace SharedAddin.Entity
{
    public class Properties
    {
        /// <summary>
        /// Property names used as tags. Their values are the names passed to the methods below.
        /// </summary>
        public static readonly string DeferredDeliveryTag = "MailExpressDeferredDelivery";
        public static readonly string SendOptionsGuidTag = "MailExpressSendOptionsGUID";
        public static readonly string DetectedLanguage = "MailExpressDetectedLanguage";
        public static readonly string PackageGuidTag = "MailExpressPackageGUID";
        public static readonly string ProcessEmailTag = "MailExpressProcessEmail";
        public static readonly string IgnoreEmailTag = "MailExpressIgnoreEmail";
        public static readonly string IrmPermission = "MailExpressIrmPermission";
        public static readonly string IrmTemplateGuid = "MailExpressIrmTemplateGuid";

        /// <summary>
        /// Namespace GUIDs under which the named properties are addressed in filters.
        /// GetPropertyNamespace picks one by Outlook version.
        /// </summary>
        private const string CUSTOM_PROPERTY_NAMESPACE_GUID_2003 = "{00020329-0000-0000-C000-000000000046}";
        private const string CUSTOM_PROPERTY_NAMESPACE_GUID_2007 = "{A45912DA-1DEE-42E0-A15E-E85DD6577FB0}";
        private const string UNICODE_STRING_HEX_CODE = "0x0000001f";
        protected const string FILTER_NAMESPACE = "http://schemas.microsoft.com/mapi/string/";

        protected readonly MailItem _mailItem;
        protected readonly Email _email;
        // Used in optional parameters
        protected readonly object _missing = Type.Missing;

        public Properties(MailItem pMailItem, Email pEmail)
        {
            _mailItem = pMailItem;
            _email = pEmail;
        }

        public virtual bool HasProperty(string pPropertyName)
        {
            using (var userProperties = _mailItem.UserProperties.WithComCleanup())
            using (var property = userProperties.Resource.Find(pPropertyName, true).WithComCleanup())
            {
                if (property.Resource != null)
                {
                    Logger.Log.Debug(string.Format("HasProperty returning true on property {0}", pPropertyName));
                    return true;
                }

                Logger.Log.Debug(string.Format("HasProperty returning false on property {0}", pPropertyName));
                return false;
            }
        }

        public virtual void CreateProperty(string pPropertyName, string pPropertyValue)
        {
            using (var userProperties = _mailItem.UserProperties.WithComCleanup())
            using (var property = userProperties.Resource.Add(pPropertyName, OlUserPropertyType.olText, false, _missing).WithComCleanup())
            {
                property.Resource.Value = pPropertyValue;
                Logger.Log.Debug(string.Format("Created property {0} with value \"{1}\"", pPropertyName, pPropertyValue));
            }
        }

        public virtual void RemoveProperty(string pPropertyName)
        {
            using (var userProperties = _mailItem.UserProperties.WithComCleanup())
            using (var property = userProperties.Resource.Find(pPropertyName, true).WithComCleanup())
            {
                if (property.Resource != null)
                {
                    property.Resource.Delete();
                    Logger.Log.Debug(string.Format("RemoveProperty removed property {0}", pPropertyName));
                }
                else
                {
                    Logger.Log.Debug(string.Format("RemoveProperty did not remove property {0}", pPropertyName));
                }
            }
        }

        public virtual string GetPropertyValue(string pPropertyName)
        {
            string propertyValue = null;

            using (var userProperties = _mailItem.UserProperties.WithComCleanup())
            using (var property = userProperties.Resource.Find(pPropertyName, true).WithComCleanup())
            {
                if (property.Resource != null)
                {
                    // Returns null when the property is absent, so callers can tell a missing
                    // property from an empty value.
                    propertyValue = property.Resource.Value.ToString();
                    Logger.Log.Debug(string.Format("GetPropertyValue found property {0} with value \"{1}\"", pPropertyName, propertyValue));
                }
                else
                {
                    Logger.Log.Debug(string.Format("GetPropertyValue did not find property {0}", pPropertyName));
                }
                return propertyValue;
            }
        }

        public static Items GetItemsWithProperty(MAPIFolder pFolder, string pPropertyName)
        {
            var unicodeHexCode = string.Empty;

            // If the Outlook major version is not 2003 then the filter must add a second hex code.  References:
            // http://msdn.microsoft.com/en-us/library/dd318959%28EXCHG.80%29.aspx
            // http://msdn.microsoft.com/en-us/library/cc765719.aspx
            // http://msdn.microsoft.com/en-us/library/cc765720.aspx
            // http://msdn.microsoft.com/en-us/library/cc842195.aspx
            if (Addin.OutlookMajorVersion != (int)OUTLOOK_VERSION.OUTLOOK_2003)
            {
                unicodeHexCode = string.Format("/{0}", UNICODE_STRING_HEX_CODE);
            }

            var filter = string.Format("@SQL=NOT(\"{0}/{1}\" IS NULL)",
                                       FILTER_NAMESPACE + GetPropertyNamespace(),
                                       pPropertyName + unicodeHexCode);
            Items items;
            using (var itemsResource = pFolder.Items.WithComCleanup())
            {
                // The Items collection is released when the using block ends. The restricted
                // result is returned to the caller, who owns it.
                items = itemsResource.Resource.Restrict(filter);
                Logger.Log.Debug(string.Format("GetItemsWithProperty found {0} items with property {1}", items.Count, pPropertyName));
                return items;
            }
        }

        public static bool FindByProperty(MAPIFolder pFolder, string pPropertyName, string pPropertyValue, ref MailItem pMailItem)
        {
            var unicodeHexCode = string.Empty;
            pMailItem = null;

            // See comments in GetItemsWithProperty
            if (Addin.OutlookMajorVersion != (int)OUTLOOK_VERSION.OUTLOOK_2003)
            {
                unicodeHexCode = string.Format("/{0}", UNICODE_STRING_HEX_CODE);
            }

            string filter = string.Format("@SQL=\"{0}/{1}\" = '{2}'",
                                          FILTER_NAMESPACE + GetPropertyNamespace(),
                                          pPropertyName + unicodeHexCode,
                                          pPropertyValue == null ? null : pPropertyValue.Replace("'", "''"));
            using (var items = pFolder.Items.WithComCleanup())
            {
                // An empty folder skips Find, leaving pMailItem null and returning false.
                if (items.Resource.Count > 0)
                {
                    // Find returns the first match. A match that is not a MailItem becomes null
                    // through the as cast and is reported as not found.
                    pMailItem = items.Resource.Find(filter) as MailItem;
                    if (pMailItem != null)
                    {
                        Logger.Log.Debug(string.Format("FindByProperty found item with property {0} having value \"{1}\"", pPropertyName, pPropertyValue));
                    }
                    else
                    {
                        Logger.Log.Debug(string.Format("FindByProperty did not find item with property {0} having value \"{1}\"", pPropertyName, pPropertyValue));
                    }
                }
            }

            return !(pMailItem == null);
        }

        protected static string GetPropertyNamespace()
        {
            if (Addin.OutlookMajorVersion == (int)OUTLOOK_VERSION.OUTLOOK_2003)
            {
                return CUSTOM_PROPERTY_NAMESPACE_GUID_2003;
            }

            return CUSTOM_PROPERTY_NAMESPACE_GUID_2007;
        }
    }
}
