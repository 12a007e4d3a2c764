/*
 * Declares an exception type for the Redemption namespace, adding no members beyond Exception.
 */
using System;
namespace Redemption
{
    public class RedemptionException : Exception
    {
        /// <summary>
        /// The only constructor takes no message or inner exception, so both keep Exception's
        /// defaults.
        /// </summary>
        public RedemptionException()
        {
        }
    }
}
