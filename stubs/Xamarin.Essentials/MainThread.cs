// Stand-in for Xamarin.Essentials.MainThread (Xamarin.Essentials package): runs on the host's
// main thread captured by Platform.Init.
using System;
using System.Threading;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Access to the main (UI) thread.
    /// </summary>
    public static class MainThread
    {
        /// <summary>
        /// True when the caller runs on the main thread.
        /// </summary>
        public static bool IsMainThread => Thread.CurrentThread == Platform.MainThreadObject;

        /// <summary>
        /// Runs the action at once on the main thread, else queues it there.
        /// </summary>
        /// <param name="p_aAction">Action to run</param>
        public static void BeginInvokeOnMainThread(Action p_aAction)
        {
            if (IsMainThread)
            {
                p_aAction();
            }
            else
            {
                Platform.MainContext.Post((l_oState) => p_aAction(), null);
            }
        }
    }
}
