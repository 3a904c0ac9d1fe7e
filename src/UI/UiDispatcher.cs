using System;
using System.Threading;
using System.Windows.Threading;

namespace LormeDor.Front.UI
{
    // The plug-in's windows live on one STA thread of their own that runs a WPF dispatcher.
    public static class UiDispatcher
    {
        private static readonly object sync = new object();
        private static Dispatcher dispatcher;

        // Runs the callback on the UI thread and returns once it has run.
        public static void DispatcherCallback(Action callback)
        {
            lock (sync)
            {
                if (dispatcher == null)
                {
                    // The event holds the caller until the new thread has stored its dispatcher,
                    // so Invoke below never meets null.
                    ManualResetEvent started = new ManualResetEvent(false);
                    Thread thread = new Thread(() =>
                    {
                        dispatcher = Dispatcher.CurrentDispatcher;
                        started.Set();
                        Dispatcher.Run();
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    // The thread runs in the background, so it does not keep the process alive at
                    // exit.
                    thread.IsBackground = true;
                    thread.Start();
                    started.WaitOne();
                }
            }
            dispatcher.Invoke(callback);
        }
    }
}
