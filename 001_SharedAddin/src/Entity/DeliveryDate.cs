namespace SharedAddin.Entity
{
    #region Namespace Imports

    using System;
    using System.Diagnostics.CodeAnalysis;
    using log4net;
    using Microsoft.Office.Interop.Outlook;
    using Util;
    using Log;

    #endregion

    /// <summary>
    /// This class represents the delivery date for an email.  It is used to adjust the delivery to ensure that
    /// the pickup link is available during the life of the delivered email.
    /// </summary>
    public class DeliveryDate
    {
        /// <summary>
        /// This is the number of years to advance the delivery date.
        /// </summary>
        private const int DEFERRED_DELIVERY_YEARS = 10;

        #region Private Properties

        /// <summary>
        /// This is the mail item passed in.
        /// </summary>
        private readonly MailItem _mailItem;

        /// <summary>
        /// This is the email.
        /// </summary>
        private readonly Email _email;
      
        /// <summary>
        /// This is the null delivery time.
        /// </summary>
        private readonly DateTime NULL_TIME = new DateTime(4501, 1, 1, 0, 0, 0);

        /// <summary>
        /// This is the unset prefix.
        /// </summary>
        private const string UNSET_PREFIX = "UNSET";
        #endregion

        /// <summary>
        /// This is the constructor for this class.
        /// </summary>
        /// <param name="pMailItem">This is the mail item passed in.</param>
        /// <param name="pEmail">This is the email to modify.</param>
        public DeliveryDate(MailItem pMailItem, Email pEmail)
        {
            // The mail item is passed separately from the email, so the date is read from and
            // written to this item and not from pEmail.MailItem.
            _mailItem = pMailItem;
            this._email = pEmail;
        }

        /// <summary>
        /// This is the advance method - this advances the delivery date.
        /// </summary>
        public void Advance()
        {
            // Any failure is logged as a warning and the delivery date is left however far the
            // update got.
            try
            {
                DateTime deferredDeliveryTime = this._mailItem.DeferredDeliveryTime;

                // The tag stores the ticks of the date this class last set, optionally prefixed
                // UNSET, so Advance can tell its own earlier change from a date the user edited.
                string touchedTime = _email.Properties.GetPropertyValue(Properties.DeferredDeliveryTag);

                // remove the UNSET prefix, if present
                if (!string.IsNullOrEmpty(touchedTime))
                {
                    // Dropping the prefix lets an advanced-from-unset date be compared by ticks
                    // alone, the same as any other.
                    touchedTime = touchedTime.Replace(UNSET_PREFIX, string.Empty);
                }

                // if the date doesn't equal the saved time - advance it
                if (string.IsNullOrEmpty(touchedTime) ||
                    !touchedTime.Equals(deferredDeliveryTime.Ticks.ToString()))
                {
                    // Outlook reports an unset deferred delivery as 4501-01-01; that sentinel
                    // cannot be moved forward, so a new date is built from the current time
                    // instead.
                    if (deferredDeliveryTime.Equals(NULL_TIME))
                    {
                        // The date is set a minute short of ten years from now; for example, from
                        // 2020-06-01 12:00 it becomes 2030-06-01 11:59.
                        this._mailItem.DeferredDeliveryTime = DateTime.Now.AddYears(DEFERRED_DELIVERY_YEARS).AddMinutes(-1);

                        // we revert back to the null date when we revert, so indicate this in the prefix
                        touchedTime = string.Format("{0}{1}", UNSET_PREFIX, this._mailItem.DeferredDeliveryTime.Ticks.ToString());
                    }
                    else
                    {
                        this._mailItem.DeferredDeliveryTime = deferredDeliveryTime.AddYears(DEFERRED_DELIVERY_YEARS);
                        touchedTime = this._mailItem.DeferredDeliveryTime.Ticks.ToString();
                    }

                    // The tag is written after the new date is set, so it records the ticks of the
                    // date actually stored on the item.
                    _email.Properties.CreateProperty(Properties.DeferredDeliveryTag, touchedTime);

                    Logger.Log.Info(
                        string.Format(
                            "Advancing deferred delivery date - current {0}, new {1}",
                            deferredDeliveryTime.ToString(),
                            this._mailItem.DeferredDeliveryTime.ToString()));
                }
            }
            catch (System.Exception caught)
            {
                Logger.Log.Warn("Advancing deferred delivery date", caught);
            }
        }

        /// <summary>
        /// This is the revert method - this reverts the advanced delivery date.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public void Revert()
        {
            try
            {
                DateTime deferredDeliveryTime = _mailItem.DeferredDeliveryTime;

                // An unset date has nothing to revert, and the tag is left as it is.
                if (!deferredDeliveryTime.Equals(NULL_TIME))
                {
                    string touchedTime = _email.Properties.GetPropertyValue(Properties.DeferredDeliveryTag);

                    // handle the elements that were originally unset
                    if (!string.IsNullOrEmpty(touchedTime) &&
                        touchedTime.StartsWith(UNSET_PREFIX))
                    {
                        _mailItem.DeferredDeliveryTime = NULL_TIME;
                    }
                    else
                    {
                        // This subtracts ten years from whatever date is on the item now, even one
                        // the user changed after Advance, and only undoes the advance exactly when
                        // the date was left untouched.
                        _mailItem.DeferredDeliveryTime = deferredDeliveryTime.AddYears(-DEFERRED_DELIVERY_YEARS);
                    }

                    // The tag is removed so a later Advance treats the email as untouched.
                    _email.Properties.RemoveProperty(Properties.DeferredDeliveryTag);
                    Logger.Log.Info(
                        string.Format(
                            "Reverting deferred delivery date - current {0}, new {1}", deferredDeliveryTime, this._mailItem.DeferredDeliveryTime));
                }
            }
            catch (System.Exception caught)
            {
                Logger.Log.Warn("Reverting deferred delivery date", caught);
            }
        }
    }
}
