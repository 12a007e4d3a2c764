using SharedAddin.Log;
using System;
using System.Windows.Forms;

namespace SharedAddin.Extensions
{
    internal static class ControlExtensions
    {
        #region PerformSynchronousInvocation, PerformAsynchronousInvocation
        public delegate void ArgumentListDelegate(object[] pArgs);

        private delegate void ExecuteTaskWithArgDelegate(ArgumentListDelegate pDelegate, object[] pArgs);
        private delegate void ExecuteTaskDelegate(MethodInvoker pMethodInvoker);

        /// <summary>
        /// Both delegates are built once in the static constructor, so each marshalled call reuses
        /// them instead of creating new ones.
        /// </summary>
        private static readonly ExecuteTaskWithArgDelegate _executeTaskWithArgDelegate;
        private static readonly ExecuteTaskDelegate _executeTaskDelegate;

        static ControlExtensions()
        {
            _executeTaskDelegate = new ExecuteTaskDelegate(ExecuteTask);
            _executeTaskWithArgDelegate = new ExecuteTaskWithArgDelegate(ExecuteTask);
        }

        /// <summary>
        /// Perform Synchronous invocation for controls with delegate with argument list, "Method()".
        /// Control only has "Invoke" and "BeginInvoke".
        /// </summary>
        public static void PerformSynchronousInvocation(this Control pControl, ArgumentListDelegate pDelegate, object[] pArgs)
        {
            try
            {
                // Invoke blocks until the UI thread has run the delegate. Exceptions from the
                // delegate reach this catch and are logged, not rethrown.
                if (pControl.InvokeRequired)
                    pControl.Invoke(_executeTaskWithArgDelegate, new object[] { pDelegate, pArgs });
                else
                    ExecuteTask(pDelegate, pArgs);
            }
            catch (Exception e)
            {
                Logger.Log.Error(String.Format("Executing synchronous invocation for control {0}", pControl.Name), e);
            }
        }

        /// <summary>
        /// Perform Synchronous invocation for controls with delegate without arguments, "Method()".
        /// Control only has "Invoke" and "BeginInvoke".
        /// </summary>
        public static void PerformSynchronousInvocation(this Control pControl, MethodInvoker pMethodInvoker)
        {
            try
            {
                if (pControl.InvokeRequired)
                    pControl.Invoke(_executeTaskDelegate, new object[] { pMethodInvoker });
                else
                    ExecuteTask(pMethodInvoker);
            }
            catch (Exception e)
            {
                Logger.Log.Error(String.Format("Executing synchronous invocation for control {0}", pControl.Name), e);
            }
        }


        /// <summary>
        /// Perform Asynchronous invocation for controls with delegate with argument list, "Method()".
        /// Control only has "Invoke" and "BeginInvoke".
        /// </summary>
        public static void PerformAsynchronousInvocation(this Control pControl, ArgumentListDelegate pDelegate, object[] pArgs)
        {
            try
            {
                // BeginInvoke returns at once. Exceptions thrown later on the UI thread do not
                // reach this catch; only failures to post the call do.
                if (pControl.InvokeRequired)
                    pControl.BeginInvoke(_executeTaskWithArgDelegate, new object[] { pDelegate, pArgs });
                else
                    ExecuteTask(pDelegate, pArgs);
            }
            catch (Exception e)
            {
                Logger.Log.Error(String.Format("Executing asynchronous invocation for control {0}", pControl.Name), e);
            }
        }

        /// <summary>
        /// Perform Asynchronous invocation for controls with delegate without arguments, "Method()".
        /// Control only has "Invoke" and "BeginInvoke".
        /// </summary>
        public static void PerformAsynchronousInvocation(this Control pControl, MethodInvoker pMethodInvoker)
        {
            try
            {
                if (pControl.InvokeRequired)
                    pControl.BeginInvoke(_executeTaskDelegate, new object[] { pMethodInvoker });
                else
                    ExecuteTask(pMethodInvoker);
            }
            catch (Exception e)
            {
                Logger.Log.Error(String.Format("Executing asynchronous invocation for control {0}", pControl.Name), e);
            }
        }

        /// <summary>
        /// Execute task with delegate with argument list, "Method()".
        /// </summary>
        static private void ExecuteTask(ArgumentListDelegate pDelegate, object[] pArgs)
        {
            pDelegate(pArgs);
        }

        /// <summary>
        /// Execute task with delegate without argument.
        /// </summary>
        static private void ExecuteTask(MethodInvoker pMethodInvoker)
        {
            pMethodInvoker();
        }

        #endregion
    }
}
