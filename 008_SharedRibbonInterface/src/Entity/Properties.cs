/*
 * Reads and writes named string properties on a mail item through Outlook's PropertyAccessor. Each
 * schema name is built from the MAPI string-property prefix, the namespace from
 * GetPropertyNamespace, and the property name. HasProperty guards removal and reading, so neither
 * looks up a property the check reports absent. Writes and deletes save the item at once.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.Log;

namespace SharedRibbonInterface.Entity
{
  public class Properties : SharedAddin.Entity.Properties
  {
    public Properties(MailItem pMailItem, Email pEmail)
      : base(pMailItem, pEmail)
    {            
    }

    public override bool HasProperty(string pPropertyName)
    {
      // Any failure in the lookup, such as a property that is not on the item, is logged at Debug
      // level and reported as false instead of being thrown.
      try
      {
        using (var propertyAccessor = _mailItem.PropertyAccessor.WithComCleanup())
        {
          var schemaName = GetSchemaName(pPropertyName);
          var result = (propertyAccessor.Resource.GetProperty(schemaName));
          if (result != null)
          {
            Logger.Log.Debug(string.Format("HasProperty returning true on property {0}", pPropertyName));
            return true;
          }
          Logger.Log.Debug(string.Format("HasProperty returning false on property {0}", pPropertyName));
          return false;
        }
      }
      catch (System.Exception e)
      {
        Logger.Log.Debug(string.Format("Error getting property {0}", pPropertyName), e);
      }
      return false;
    }

    public override void CreateProperty(string pPropertyName, string pPropertyValue)
    {
      using (var propertyAccessor = _mailItem.PropertyAccessor.WithComCleanup())
      {
        var schemaName = GetSchemaName(pPropertyName);
        propertyAccessor.Resource.SetProperty(schemaName, pPropertyValue);
        // Saving straight away persists the new value; unlike HasProperty, exceptions here reach
        // the caller.
        _mailItem.Save();
        Logger.Log.Debug(string.Format("Created property {0} with value \"{1}\"", pPropertyName, pPropertyValue));
      }
    }

    public override void RemoveProperty(string pPropertyName)
    {
      // Checking first means a missing property returns quietly instead of making DeleteProperty
      // fail.
      if (!HasProperty(pPropertyName))
      {
        Logger.Log.Debug(string.Format("RemoveProperty property {0} was not found", pPropertyName));
        return;
      }
      using (var propertyAccessor = _mailItem.PropertyAccessor.WithComCleanup())
      {
        var schemaName = GetSchemaName(pPropertyName);
        propertyAccessor.Resource.DeleteProperty(schemaName);
        _mailItem.Save();
        Logger.Log.Debug(string.Format("RemoveProperty removed property {0}", pPropertyName));
      }
    }

    public override string GetPropertyValue(string pPropertyName)
    {
      string propertyValue = null;
      if (!HasProperty(pPropertyName))
      {
        Logger.Log.Debug(string.Format("GetPropertyValue property {0} was not found", pPropertyName));
        return propertyValue;
      }

      //Microsoft's recommended syntax is to use
      //MailItem.PropertyAccessor.GetProperty(PropertyTag)
      using (var propertyAccessor = _mailItem.PropertyAccessor.WithComCleanup())
      {
        var schemaName = GetSchemaName(pPropertyName);
        // The as cast yields null for a value stored with a non-string type, so such a property
        // reads as not found.
        propertyValue = propertyAccessor.Resource.GetProperty(schemaName) as string;
        if (propertyValue != null)
          Logger.Log.Debug(string.Format("GetPropertyValue found property {0} with value \"{1}\"", pPropertyName, propertyValue));
        else
          Logger.Log.Debug(string.Format("GetPropertyValue did not find property {0}", pPropertyName));
      }
      return propertyValue;
    }

    string GetSchemaName(string pPropertyName)
    {
      // For example, a namespace "abc" and a name "Flag" give the prefix followed by "abc/Flag".
      return string.Format("{0}{1}/{2}", "http://schemas.microsoft.com/mapi/string/", GetPropertyNamespace(), pPropertyName);
    }
  }
}
