using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace SharedAddin.Extensions
{
    internal static class CollectionExtensions
    {
        /// <summary>
        /// Check if an IEnumerable<string> contains a value missing the case.
        /// </summary>
        /// <param name="pArray">Array of values to check against the given val.</param>
        /// <param name="pVal">Value to check if it exists in the array.</param>
        /// <returns>Does the array contain the given value.</returns>
        public static bool ContainsCaseInsensitive(this IEnumerable<string> pArray, string pVal)
        {
            // Lower-cases in the current culture. A null element or a null pVal throws. The whole
            // sequence is copied even when an early element matches.
            List<string> matchingElements = new List<string>(pArray).FindAll(s => s.ToLower() == pVal.ToLower());
            return matchingElements.Count > 0;
        }

        /// <summary>
        /// Check if an IEnumerable<T> contains a value using a custom comparison.
        /// </summary>
        /// <typeparam name="T">The type that is stored in the array.</typeparam>
        /// <param name="pArray">Array of values to check against.</param>
        /// <param name="pPredicate">The method predicate used to check if the type matches.</param>
        /// <returns>If the type exists in the array.</returns>
        public static bool Contains<T>(this IEnumerable<T> pArray, Predicate<T> pPredicate, ref T pFoundItem)
        {
            // pFoundItem receives the first match and is left unchanged when nothing matches.
            List<T> matchingElements = new List<T>(pArray).FindAll(pPredicate);
            if (matchingElements.Count > 0) 
            {
                pFoundItem = matchingElements[0];
            }
            return matchingElements.Count > 0;
        }

        /// <summary>
        /// Checks if a list matches the other list, the order of the items will be ordered so its order insenstive.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails")]
        public static bool Matches<T>(this IEnumerable<T> pArray1, IEnumerable<T> pArray2)
        {
            // Both null counts as a match; exactly one null does not.
            if (pArray1 == null && pArray2 != null || pArray1 != null && pArray2 == null)
                return false;

            if (pArray1 != null && pArray2 != null)
            {
                // The inputs are copied so sorting does not reorder the callers' collections.
                List<T> sameTypeList1 = new List<T>(pArray1);
                List<T> sameTypeList2 = new List<T>(pArray2);

                if (sameTypeList1.Count != sameTypeList2.Count)
                    return false;

                // sort the items so that the order of
                // the item doesn't matter for "Matching"
                sameTypeList1.Sort();
                // Uses the default comparer, so Sort throws InvalidOperationException if T is not
                // comparable. Duplicates count: {1,1,2} and {1,2,2} have the same count but do not
                // match.
                sameTypeList2.Sort();

                for (int i = 0; i < sameTypeList1.Count; i ++)
                {
                    // A null element in the first list throws here.
                    if (!sameTypeList1[i].Equals(sameTypeList2[i]))
                        return false;
                }
            }
            return true;
        }
    }
}
