using System;
using Microsoft.Office.Interop.Outlook;
using SharedAddin;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.Log;
using SharedAddin.Settings;

namespace SharedRibbonInterface.Entity
{
  public class SendUsingAccount : AbstractSendUsingAccount
  {
    readonly NameSpace _session;
    
    public SendUsingAccount(MailItem pMailItem)
      : base(pMailItem)
    {
      // The session is held for the object's lifetime so that account lookups do not need the
      // application again.
      _session = _application.Session;
    }

    /// <summary>
    /// Returns the account type of the SendUsingAccount property
    /// </summary>
    /// <returns></returns>
    public override string GetAccountType()
    {
      // Null means that no send account is set on the item.
      return _mailItem.SendUsingAccount == null ? null :
        _mailItem.SendUsingAccount.AccountType.ToString();
    }


    /// <summary>
    /// Sets the account associated with the store for the MailItem. If not possible, set the account
    /// to the first account in the list of accounts
    /// </summary>
    public override void SetAccount()
    {
      Account account = null;
      try
      {
        // An account that is already set, whether by the user or by Outlook, is never overwritten.
        if (_mailItem.SendUsingAccount != null)
          return;

        // Finding the store's account is only tried on major version 14 or later; earlier versions
        // go straight to the first account.
        if (Addin.OutlookMajorVersion >= 14)
          account = GetAccountAssociatedWithStore(_mailItem);

        //note: http://blogs.msdn.com/b/operations/archive/2008/03/10/the-case-of-the-purple-screenshot.aspx
        using (var accounts = _session.Accounts.WithComCleanup())
        {
          // Outlook collections are 1-based, so index 1 is the first account in the profile.
          if (account == null && accounts.Resource.Count > 0)
          {
            Logger.Log.Debug("Could not find account associated with store, setting SendUsingAccount property to first account in profile");
            account = accounts.Resource[1];
          }

          // If the profile has no accounts, account stays null, and reading DisplayName throws;
          // the catch below logs that at debug level.
          _mailItem.SendUsingAccount = account;
          Logger.Log.Info(string.Format("Set SendUsingAccount property for email to account with display name \"{0}\"",
           account.DisplayName));
        }
      }
      catch(System.Exception ex)
      {
        Logger.Log.Debug("Setting SendUsingAccount property", ex);
      }
    }

    /// <summary>
    /// Gets the number of Accounts in the Outlook Session Namespace
    /// </summary>
    /// <returns></returns>
    public override int GetNumberOfAccounts()
    {
      using (var accounts = _session.Accounts.WithComCleanup())
      {
        return accounts.Resource.Count;
      }
    }

    /// <summary>
    /// Returns the full display name of the account associated with the store for the item
    /// </summary>
    /// <param name="pMailItem"></param>
    /// <returns></returns>
    Account GetAccountAssociatedWithStore(MailItem pMailItem)
    {
      // The helper fills in the display name by ref; if it stays empty, no account matches and
      // null is returned.
      string accountDisplayName = string.Empty;
      GetAccountInfoAssociatedWithStore(ref accountDisplayName);

      //note: can't use Accounts["accountDisplayName"] to get account, this will fail. Must enumerate all accounts
      foreach (Account acct in _session.Accounts.ComLinq<Account>())
      {
        if (acct.DisplayName.Equals(accountDisplayName))
        {
          return acct;
        }
      }
      return null;
    }
  }
}
