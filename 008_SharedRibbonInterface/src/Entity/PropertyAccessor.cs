/*
 * Gives shared code one way to set, get and delete properties on either an Outlook attachment or a
 * mail item. GetPropertyAccessor picks the object's own accessor by type; for any other object it
 * returns null, so setting and removing do nothing and getting returns null. Every exception is
 * logged at Error level and swallowed, and GetProperty then returns null.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.Log;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace SharedRibbonInterface.Entity
{
  class PropertyAccessor : IPropertyAccessor
  {
    public void SetProperty(object pObject, string pSchemaName, object pValue)
    {
      try
      {
        var pa = GetPropertyAccessor(pObject);
        if (pa != null)
          pa.SetProperty(pSchemaName, pValue);
      }
      catch (System.Exception e)
      {
        Logger.Log.Error(string.Format("Setting property \"{0}\" value", pSchemaName), e);
      }

    }

    public object GetProperty(object pObject, string pSchemaName)
    {
      try
      {
        var pa = GetPropertyAccessor(pObject);
        if (pa != null)
          return pa.GetProperty(pSchemaName);
        // Null here means the object was neither an attachment nor a mail item, which callers
        // cannot tell apart from an unset property.
        return null;
      }
      catch (System.Exception e)
      {
        Logger.Log.Error(string.Format("Getting property \"{0}\" value", pSchemaName), e);
      }
      return null;
    }

    public void RemoveProperty(object pObject, string pSchemaName)
    {
      try
      {
        var pa = GetPropertyAccessor(pObject);
        if (pa != null)
          pa.DeleteProperty(pSchemaName);
      }
      catch (System.Exception e)
      {
        Logger.Log.Error(string.Format("Removing property \"{0}\" value", pSchemaName), e);
      }

    }

    private _PropertyAccessor GetPropertyAccessor(object pObject)
    {
      _PropertyAccessor pc = null;

      if (pObject is Attachment)
      {
        var a = pObject as Attachment;
        pc = a.PropertyAccessor;
      }
      else if (pObject is MailItem)
      {
        var m = pObject as MailItem;
        pc = m.PropertyAccessor;
      }
      return pc;
    }
  }
}
