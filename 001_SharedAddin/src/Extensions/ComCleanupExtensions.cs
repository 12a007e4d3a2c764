using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharedAddin.Log;

namespace SharedAddin.Extensions
{
    public static class ComCleanupExtensions
    {
        /// <summary>
        /// Wrap a COM resource in a ComObjectWrapper for proper cleanup.
        /// 
        /// The IDisposable pattern is used to auto call ReleaseComObject on the contained resource.
        /// 
        /// Example:  using (SomeResource.WithComCleanup()) { // contained resource will be cleaned up at the end of the block. }
        /// </summary>
        public static ComObjectWrapper<T> WithComCleanup<T>(this T pResource) where T : class
        {
            return (new ComObjectWrapper<T>(pResource));
        }

        /// <summary>
        /// Foreach extension for IEnumerable that allows for the auto cleanup of all com handles.
        /// 
        /// Example:  foreach (var item in MyComCollection.ComLinq()) { // Each List item is auto handled. }
        /// </summary>
        public static IEnumerable<T> ComLinq<T>(this IEnumerable pComCollection) where T : class
        {
            // Passes ReleaseComObject for each item and for the enumerator to the wrapper, so both
            // are released as the loop advances.
            return new ComCleanupWrapper<T>(pComCollection, ReleaseComObject<T>, ReleaseComObject<IEnumerator>);
        }

        /// <summary>
        /// Release a COM object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pResource"></param>
        public static void ReleaseComObject<T>(this T pResource) where T : class
        {
            // Null and non-COM objects are ignored, so the method can be called on any reference
            // type. ReleaseComObject decrements the runtime callable wrapper's count.
            if (pResource != null && Marshal.IsComObject(pResource))
            {
                Marshal.ReleaseComObject(pResource);
                // This clears only the local parameter. The caller's variable still refers to the
                // released object and must not be used afterwards.
                pResource = null;
            }
        }
    }
    
    /// <summary>
    /// This class, acts like a scope handler to cleanup pointer handles when the scope is complete.
    /// </summary>
    public class ComObjectWrapper<T> : IDisposable where T : class
    {
        /// <summary>
        /// Resource will be referenced below. This might be pontetially dangerous though since it can be altered in the code, so be careful.
        /// </summary>
        public T Resource { get; private set; }

        public ComObjectWrapper(T pResource)
        {
            Resource = pResource;
        }

        /// <summary>
        /// The cleanup logic for the resource.
        /// </summary>
        public void Dispose()
        {
            // After Dispose, Resource refers to a released object. Each further Dispose call
            // releases it again.
            Resource.ReleaseComObject();
        }
    }

}
