/*
 * Shows a search's progress in a toolbar label and progress bar, driven by events from the
 * asynchronous operation. The constructor adds an initial progress entry, sets the bar's range to
 * 0 to 100 and subscribes to progress and completion events. Go then calls Set on the operation.
 * Cancellation takes effect only at the next progress update, which forwards it to the operation.
 */
using System;
using System.Windows.Forms;
using Valnenix.Controls;
using Valnenix.Diagnostics;
using System.Threading;

namespace Valnenix.PowerControls.Types.SharePoint
{
    public class SharePointSearchProgressDisplay
    {
        private bool myCancelled;
        private AsyncOperationInfo myOperation;
        private ToolStripLabel myProgressLabel;
        private ToolStripProgressBar myProgressBar;
        /// <summary>
        /// Set when the operation reports completion, and created in the unsignaled state.
        /// </summary>
        ManualResetEvent myFinished = new ManualResetEvent(false);

        public SharePointSearchProgressDisplay(AsyncOperationInfo operation, ToolStripProgressBar progressBar, ToolStripLabel label, SharePointSearchCriteria criteria)
        {
            string fname = "SharePointSearchProgressDisplay::SharePointSearchProgressDisplay";
            Logger.MethodStart(fname, new object[] {  });
            myCancelled = false;
            myOperation = operation;
            myOperation.AddProgress("", 1, 0, true, ProgressStageType.InProgress);
            myProgressLabel = label;
            myProgressBar = progressBar;
            myProgressBar.Minimum = 0;
            myProgressBar.Value = 0;
            myProgressBar.Maximum = 100;
            operation.ProgressUpdated += new EventHandler<ProgressUpdatedEventArgs>(operation_ProgressUpdated);
            operation.Completed += new NoArgsEventHandler(operation_Completed);
            Logger.MethodEnd(fname);
        }

        public void Go()
        {
            Logger.MethodStart("SharePointSearchProgressDisplay::Go", new object[] {  });
			myOperation.Set();
            Logger.MethodEnd("SharePointSearchProgressDisplay::Go");
        }

        private void operation_Completed()
        {
            myFinished.Set();
        }

        /// <summary>
        /// Runs on every progress report. An empty status leaves the label's current text in place.
        /// PercentageComplete must stay within the 0 to 100 range set in the constructor, because
        /// ToolStripProgressBar rejects values outside its range.
        /// </summary>
        void operation_ProgressUpdated(object sender, ProgressUpdatedEventArgs e)
        {
            if (myCancelled)
            {
                myOperation.Cancel();
            }

            if (!string.IsNullOrEmpty(e.Status)) 
            {
                myProgressLabel.Text = e.Status;
            }
            myProgressBar.Value = e.PercentageComplete;
        }

        public bool Cancel
        {
            get
            {
                return myCancelled;
            }
            set
            {
                myCancelled = value;
            }
        }
    }
}
