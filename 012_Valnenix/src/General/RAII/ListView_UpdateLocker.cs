/*
 * Ties a ListView's BeginUpdate/EndUpdate pair to a using block: the constructor starts the update
 * and Dispose ends it at most once.
 */
using System;
using System.Windows.Forms;


namespace Valnenix.General.RAII
{
    public class ListView_UpdateLocker: IDisposable
    {
        private ListView myControl;
        private bool disposed = false;

        public ListView_UpdateLocker(ListView control)
        {
            // Speed up ListView updates by suspending layout logic
            // until all updates are complete (used in conjunction with
            // the using statement to guarantee the dispose method is called)
            myControl = control;
            myControl.BeginUpdate();
        }

        ~ListView_UpdateLocker()
        {
            Dispose(false);
        }


        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // EndUpdate runs only on an explicit Dispose; the finalizer path just marks the
                // object disposed and leaves the control alone.
                if (disposing)
                {
                    myControl.EndUpdate();
                }
                disposed = true;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
