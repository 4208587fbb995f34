using System.Threading;

namespace GARRETRA.EG.JalraLin
{
    /// <summary>
    /// Utility class to handle making new threads with the proper culture info
    /// </summary>
    class DialogRunner
    {
        private object _state;
        private WaitCallback _callback;
        private ManualResetEvent _resetEvent;

        /// <summary>
        /// Creates a dialog runner
        /// </summary>
        /// <param name="state"></param>
        /// <param name="callback"></param>
        public DialogRunner(object state, WaitCallback callback)
        {
            _state = state;
            _callback = callback;
            _resetEvent = new ManualResetEvent(true);
        }

        /// <summary>
        /// Runs the callback on an STA thread
        /// </summary>
        public void RunOnAnStaThread()
        {
            // open the dialog on an STA Thread so the SaveAs Dialog will work, sigh.

            Thread sd = new Thread(InternalRun);
            // This was the fix for hanging dialogs, setApartmentState needs to be called
            // before we set current culture or we get STA errors.
            sd.SetApartmentState(ApartmentState.STA);
            sd.CurrentCulture = App.Culture;
            sd.CurrentUICulture = App.Culture;
            // The event starts signalled, so it must be reset before Start or WaitOne would return
            // at once.
            _resetEvent.Reset();
            sd.Start();
            // Blocks the caller until the callback returns or throws.
            _resetEvent.WaitOne();
        }

        private void InternalRun()
        {
            try
            {
                if (_callback != null)
                    _callback(_state);
            }
            finally
            {
                // Set in finally so a throwing callback still releases the waiting caller.
                _resetEvent.Set();
            }
        }
    }
}
