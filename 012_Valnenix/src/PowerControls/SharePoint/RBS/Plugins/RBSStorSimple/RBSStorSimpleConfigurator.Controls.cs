/*
 * Lets the user set each of the two active path boxes by browsing for a folder or by dragging one
 * onto the box. BrowseForPath runs the single folder dialog for whichever box it is given.
 * GetFolderFromDrag decides for both DragOver and DragDrop whether the dragged data names an
 * existing folder, so a drop is accepted exactly when the hover showed a copy cursor.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Valnenix.Controls;

namespace Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSStorSimple
{
    public partial class RBSStorSimpleConfigurator : UserControl, IRBSStorSimpleConfigurator
    {
        private void browsePath1Button_Click(object sender, EventArgs e)
        {
            BrowseForPath(activeBlobStorePath1TextBox, string.Format(BrowseDescriptionFormat, "1"));
        }

        private void browsePath2Button_Click(object sender, EventArgs e)
        {
            BrowseForPath(activeBlobStorePath2TextBox, string.Format(BrowseDescriptionFormat, "2"));
        }

        /// <summary>
        /// The dialog opens at the box's current text and has no new-folder button. The box changes
        /// only when the user confirms with OK, so cancelling keeps what was typed.
        /// </summary>
        private void BrowseForPath(TextBox focusedTextBox, string description)
        {
            string currentFolder = focusedTextBox.Text;
            folderBrowserDialog1.SelectedPath = currentFolder;
            folderBrowserDialog1.ShowNewFolderButton = false;
            folderBrowserDialog1.Description = description;
            if (DialogResult.OK == folderBrowserDialog1.ShowDialog())
                focusedTextBox.Text = folderBrowserDialog1.SelectedPath;
        }

        /// <summary>
        /// Returns the first dropped item only if the data is a file drop and that item names a
        /// directory that exists. A dropped file, an empty list or other kinds of data give null.
        /// </summary>
        private string GetFolderFromDrag(IDataObject dragData)
        {
            string newFolder = null;
            if (dragData.GetDataPresent(DataFormats.FileDrop, false))
            {
                string[] folders = (string[])dragData.GetData(DataFormats.FileDrop);
                if (folders.Length != 0)
                    if (Directory.Exists(folders[0]))
                        newFolder = folders[0];
            }
            return newFolder;
        }

        private void activeBlobStorePath1TextBox_DragOver(object sender, DragEventArgs e)
        {
            // Setting the effect to None here makes Windows Forms skip DragDrop for data this box
            // would not take.
            if (GetFolderFromDrag(e.Data) != null)            
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        private void activeBlobStorePath1TextBox_DragDrop(object sender, DragEventArgs e)
        {
            // The drop data is checked again here, and a null result leaves the box unchanged.
            string newFolder = GetFolderFromDrag(e.Data);
            if (newFolder != null)
                activeBlobStorePath1TextBox.Text = newFolder;
        }

        private void activeBlobStorePath2TextBox_DragOver(object sender, DragEventArgs e)
        {
            if (GetFolderFromDrag(e.Data) != null)
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        private void activeBlobStorePath2TextBox_DragDrop(object sender, DragEventArgs e)
        {
            string newFolder = GetFolderFromDrag(e.Data);
            if (newFolder != null)
                activeBlobStorePath2TextBox.Text = newFolder;
        }
    }
}
