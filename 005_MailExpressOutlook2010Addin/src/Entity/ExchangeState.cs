using System;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using SharedAddin;
using SharedAddin.Extensions;
using SharedAddin.Log;

namespace MailExpressOutlook2010Addin.Entity
{
    /// <summary>
	/// Determines the connection state to the exchange server
    /// </summary>
    internal class ExchangeState : SharedAddin.Entity.AbstractExchangeState
    {
		/// <summary>
		/// Checks whether the account associated with the store ID is connected to the exchange server
		/// </summary>
		/// <param name="pStoreID">The store ID associated with an account</param>
		/// <returns>True if the account associated with the store ID is connected to the exchange server, otherwise it returns false</returns>
    	public override bool IsConnectedToExchange(string pStoreID)
        {
	        // Written by the delegate and read after Send returns; Send blocks until the delegate
	        // has run, so the value read below is the one the delegate set.
	        bool connected = false;
			
			// Invoke delegate synchronously since we are accessing the Outlook UI thread
			SendOrPostCallback d = delegate(object o)
			{
				// Runs on the thread owning Addin.SyncContext, which is where Outlook object model
				// calls are made.
				connected = IsAccountAssociatedWithStoreConnected(pStoreID);
			};
				// Use SyncContext acccess outlook object model as a method to avoid deadlocks
				Addin.SyncContext.Send(d, null);
			
			Logger.Log.Debug(string.Format("Account associated with store ID {0} has exchange connection state {1}", 
				pStoreID, connected));
			
				return connected;
        }
		
		private bool IsAccountAssociatedWithStoreConnected(string pStoreID)
		{
			// Session and Accounts are wrapped so their COM references are released when the using
			// blocks end, even on an early return.
			using (var session = Addin.Application.Session.WithComCleanup())
			using (var accounts = session.Resource.Accounts.WithComCleanup())
			{
				if (IsAccountAssociatedWithStoreConnectedHelper(pStoreID, accounts.Resource, session.Resource))
				{
					return true;
				}
			}
			
			return false;
		}
		
		private bool IsAccountAssociatedWithStoreConnectedHelper(string pStoreID, Accounts pAccounts, NameSpace pSession)
		{
			try
			{
				// The loop enumerates pSession.Accounts again rather than pAccounts. Any exception
				// while walking accounts is logged and treated as "not connected".
				foreach (Account account in pSession.Accounts.ComLinq<Account>())
				{
					if (IsAccountConnectedToExchange(account, pStoreID))
					{
						return true;
					}
				}	
			}
			catch(System.Exception e)
			{
				Logger.Log.Error("Getting exchange connection state", e);
			}
			
			return false;
		}
		
		private bool IsAccountConnectedToExchange(Account pAccount, string pStoreID)
		{
			// A fresh Session reference is taken per account. DeliveryStore may be null, and that
			// case is handled in the helper.
			using (var session = Addin.Application.Session.WithComCleanup())
			using (var store = pAccount.DeliveryStore.WithComCleanup())
			{
				return IsAccountConnectedToExchangeHelper(pAccount, pStoreID, store.Resource, session.Resource);
			}
		}
		
		private bool IsAccountConnectedToExchangeHelper(Account pAccount, string pStoreID, Store pStore, NameSpace pSession)
		{
			if (pStore == null)
			{
				Logger.Log.Debug(string.Format("Delivery store is null for account {0}",
					pAccount.DisplayName));
				
				return false;
			}
			
			// The match is an exact, case-sensitive string comparison of store IDs. Only the
			// account whose delivery store matches is asked for its Exchange connection mode.
			if (pStore.StoreID == pStoreID)
			{
				Logger.Log.Debug("Store identifiers match");
				
				if (base.IsConnectedToExchange(pAccount.ExchangeConnectionMode, pSession))
				{
					Logger.Log.Debug(string.Format("Account {0} connected to exchange", pAccount.DisplayName));
					return true;
				}
			}
			
			return false;
		}
    }
}
