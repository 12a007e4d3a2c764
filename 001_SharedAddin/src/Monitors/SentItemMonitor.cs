using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Processors;
using SharedAddin.Entity;

namespace SharedAddin.Monitors
{
	/// <summary>
	/// Monitors the sent items folder for items with the package GUID tag.
	/// </summary>
	public sealed class SentItemMonitor : AbstractMonitor
	{
		#region members

		private readonly SentItemProcessor _sentItemProcessor;
		private readonly MAPIFolder _sentItemsFolder;
		private readonly Workspace _workspace;
		private readonly ModifySentItemDelegate _modifySentItem;

		/// <summary>
		/// Polling period in milliseconds, which is 30 seconds.
		/// </summary>
		private const int SENT_ITEMS_TIMER_INTERVAL = 30000;

		#endregion

		#region constructors

		public SentItemMonitor(MAPIFolder pSentItemsFolder)
			: base(pSentItemsFolder, SENT_ITEMS_TIMER_INTERVAL)
		{
			_workspace = Workspace.Instance;
			_sentItemsFolder = pSentItemsFolder;
			_sentItemProcessor = new SentItemProcessor();
			_modifySentItem = new ModifySentItemDelegate(_sentItemProcessor.ModifySentItem);
		}

		#endregion

		#region methods

		/// <summary>
		/// Called when the monitor timer elapses.  Synchronized with Outlook message loop.
		/// </summary>
		protected override void TimerElapsed()
		{
			// The Outlook object model is used on the message loop thread through
			// SyncContext.Send, which blocks until the callback completes.
			SendOrPostCallback sendOrPostCallback = (object state) =>
			{
				ArrayList packageList = _workspace.GetPackageFolderListCopy();
				MailItem mailItem = null;
				Items itemsWithGuidProperty = null;

				// Sent Items are only searched while some package folder exists.
				if (packageList.Count > 0)
				{
					itemsWithGuidProperty = Properties.GetItemsWithProperty(_sentItemsFolder, Properties.PackageGuidTag);
				}

				if (itemsWithGuidProperty != null)
				{
					// Outlook collections are 1-based, so the loop runs from 1 to Count.
					for (int i = 1; i <= itemsWithGuidProperty.Count; i++)
					{
						mailItem = itemsWithGuidProperty[i] as MailItem;
						// Processing runs on a thread-pool thread so the message loop is not
						// blocked; EndInvoke is never called.
						_modifySentItem.BeginInvoke(mailItem, null /* callback */, null /* state */);
					}

					Extensions.ComCleanupExtensions.ReleaseComObject(itemsWithGuidProperty);
				}
			};

			Addin.SyncContext.Send(sendOrPostCallback, null /* state */);
		}

		/// <summary>
		/// Called when a new item is added to the folder.  Synchronized with Outlook message loop.
		/// </summary>
		/// <param name="pItem">Outlook item object - may not be a mail item.</param>
		protected override void ItemAdd(object pItem)
		{
			// Both values are captured by the callback and read after Send returns, which is valid
			// because Send is synchronous.
			bool processEmail = false;
			MailItem mailItem = null;

			SendOrPostCallback sendOrPostCallback = (object state) =>
			{
				if (pItem is MailItem)
				{
					mailItem = pItem as MailItem;

					var email = new Email(mailItem);

					if (email.Properties.HasProperty(Properties.PackageGuidTag))
					{
						processEmail = true;
					}
				}
			};

			Addin.SyncContext.Send(sendOrPostCallback, null /* state */);

			if (processEmail)
			{
				_modifySentItem.BeginInvoke(mailItem, null /* callback */, null /* state */);
			}
		}

		#endregion

		#region delegates

		private delegate void ModifySentItemDelegate(MailItem pMailItem);

		#endregion
	}
}
