using System;
using System.Windows.Forms;
using System.Reflection;

namespace GalbeRia.Utilities
{
    public sealed class ThreadBridge : System.Windows.Forms.Form
    {
        private const int WM_THREAD_BRIDGE_MSG = 1025;

        private ThreadBridgeDelegate mDelegate = null;
        private object mStateData;
        private object mInData;
        private object mRetData;

        private static object mSyncRoot = new object();

        //////////////////////////////////////////////////////
		/// we MUST paint something on the main thread for the
		/// form to appear

        public ThreadBridge(object stateData, ThreadBridgeDelegate deleg)
        {
            // Show then Hide creates the window handle that Invoke needs without leaving the form
            // on screen; on CE Invalidate is called instead. Any failure here is ignored.
            Type formType = this.GetType();
            try
            {
                if (IsWS4Platform())
                {
                    MethodInfo method = formType.GetMethod("Invalidate", new Type[] { });
                    if (method != null)
                        method.Invoke(this, null);
                }
                else
                {
                    MethodInfo methodShow = formType.GetMethod("Show", new Type[] { });
                    if (methodShow != null)
                        methodShow.Invoke(this, null);

                     // we are not show the winform window
                    methodShow = formType.GetMethod("Hide", new Type[] { });
                    if (methodShow != null)
                        methodShow.Invoke(this, null);
                }
            }
            catch (Exception)
            {
            }
            
            mStateData = stateData;
            mDelegate = deleg;
            mInData = null;
        }

        //////////////////////////////////////////////////////
        /// this is where we send the object that represents the
        /// message onto this thread - when the message arrives
        /// the message handler will invoke the delegate on this
        /// thread - this method will block until the message has
        /// been processed

        public object FireDelegate(object inData)
        {
            // The lock is static, so calls through every bridge are serialized. Invoke blocks
            // until InvokeDelegate has run on the thread that created the form, which is why
            // mRetData can be read straight after it. An exception from the delegate comes back
            // through Invoke to this caller.
            lock (mSyncRoot)
            {
                object result = null;

                mInData = inData;
                mRetData = null;
                this.Invoke(new EventHandler(this.InvokeDelegate));

                result = mRetData;

                return result;
            }
        }

        /// <summary>
        /// Runs the delegate on the calling thread, with no lock and no marshalling. Returns null
        /// when no delegate was given.
        /// </summary>
        public object FireDelegateDirectly(object inData)
        {
            object obj = null;
            if (mDelegate != null)
            {
                obj = mDelegate(mStateData, inData);
            }
            return obj;
        }

        //////////////////////////////////////////////////////
        /// these are the message handlers - they are all defined
        /// to handle messages on the queue on this thread (the
        /// thread that this form was constructed on)
        //////////////////////////////////////////////////////
        public static bool IsWS4Platform()
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return true;
            return false;
        }

        private void InvokeDelegate(System.Object sender, EventArgs ev)
        {
            if (mDelegate != null)
                mRetData = mDelegate(mStateData, mInData);
        }

    }
}
