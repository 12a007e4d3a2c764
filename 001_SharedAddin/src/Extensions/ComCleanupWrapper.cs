using System;
using System.Collections;
using System.Collections.Generic;

namespace SharedAddin.Extensions
{
    /// <summary>
    /// Enumerates a COM collection and releases each item as the loop moves past it, and the
    /// enumerator when the loop ends, also when it is left early. The companion of
    /// ComObjectWrapper for collections; see ComCleanupExtensions.ComLinq.
    /// </summary>
    public class ComCleanupWrapper<T> : IEnumerable<T> where T : class
    {
        private readonly IEnumerable _comCollection;
        private readonly Action<T> _releaseItem;
        private readonly Action<IEnumerator> _releaseEnumerator;

        public ComCleanupWrapper(IEnumerable pComCollection, Action<T> pReleaseItem, Action<IEnumerator> pReleaseEnumerator)
        {
            _comCollection = pComCollection;
            _releaseItem = pReleaseItem;
            _releaseEnumerator = pReleaseEnumerator;
        }

        public IEnumerator<T> GetEnumerator()
        {
            IEnumerator enumerator = _comCollection.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    var item = (T)enumerator.Current;
                    try
                    {
                        yield return item;
                    }
                    finally
                    {
                        // Runs when the loop asks for the next item or leaves, so an item must not
                        // be used after its loop pass.
                        _releaseItem(item);
                    }
                }
            }
            finally
            {
                _releaseEnumerator(enumerator);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
