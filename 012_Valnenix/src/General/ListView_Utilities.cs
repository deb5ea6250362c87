/*
 * Static helpers for WinForms ListView controls: copying one item into another, clearing a list,
 * fitting column widths, reordering items, and finding or filling columns. MoveItemUp and
 * MoveItemDown check the bounds and then call MoveItem, which rebuilds the whole item collection
 * inside a ListView_UpdateLocker so the control repaints once. Column sizing takes one of two
 * paths. Normal lists use the control's own auto-size widths. Virtual lists are measured text by
 * text with a Graphics object from the control, and every row is read from the virtual item
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Valnenix.General.RAII;


namespace Valnenix.General
{
    public class ListView_Utilities
    {
        /// <summary>
        /// Copies all of the items properties into another ListViewItem.
        /// </summary>
        /// <param name="target">The ListViewItem to which the data is copied</param>
        /// <param name="source">The ListViewItem from which the data is copied</param>
        public static void CopyListViewItem(ListViewItem target, ListViewItem source)
        {
            target.Tag = source.Tag;
            // Subitem 0 is the item's own text, so clearing first and then setting Text leaves
            // exactly one subitem before the copy loop.
            target.SubItems.Clear();
            target.Text = source.Text;
            target.ImageIndex = source.ImageIndex;
            // The loop starts at 1 because subitem 0 was already carried over through Text; a
            // source with only its text adds nothing here.
            for (int i= 1; i< source.SubItems.Count; i++)
            {
                ListViewItem.ListViewSubItem subItem = source.SubItems[i];
                target.SubItems.Add(subItem.Text, subItem.ForeColor, subItem.BackColor, subItem.Font);
            }
        }

        /// <summary>
        /// Resets a ListView, clearing both the selected items and the items.
        /// </summary>
        /// <param name="theListView"></param>
        public static void ListView_Clear(ListView theListView)
        {
            theListView.SelectedIndices.Clear();
            theListView.Items.Clear();
        }

        /// <summary>
        /// Autosizes all columns in a ListView to the appropriate width
        /// </summary>
        /// <param name="theListView"></param>
        /// <param name="listViewColumnCountIsItemDependant">Virtual list views require this to be set in order to function correctly.</param>
        public static void ListView_AutoSizer(ListView theListView, bool listViewColumnCountIsItemDependant)
        {
            // Non-virtual lists take the short path and return, so
            // listViewColumnCountIsItemDependant only matters in virtual mode.
            if (!theListView.VirtualMode)
            {
                for (int ColumnIndex = 0; ColumnIndex < theListView.Columns.Count; ColumnIndex++)
                {
                    // -1 and -2 are the ListView's special auto-size widths, by content and by
                    // header; -2 is set last, so it is the request that stays in effect.
                    theListView.Columns[ColumnIndex].Width = -1;
                    theListView.Columns[ColumnIndex].Width = -2;
                }
                return;
            }


            List<float> columnWidth = new List<float>();


            // Setting this to false means the listview never resizes its column space, and your code will crash/cause issues with rendering
            if (listViewColumnCountIsItemDependant)
            {
                for (int itemIndex = 0; itemIndex < theListView.VirtualListSize; itemIndex++)
                {
                    // In virtual mode, reading an Items entry makes the control ask its virtual
                    // item source for that row; the retrieved item is not otherwise used here.
                    ListViewItem item = theListView.Items[itemIndex];
                }
            }


            // Initialise the columnWidth list
            for (int columnIndex = 0; columnIndex < theListView.Columns.Count; columnIndex++)
            {
                columnWidth.Add(0.0f);
            }


            // Accomodate column headings
            Graphics graphics = theListView.CreateGraphics();
            Font searchFont = theListView.Font;
            for (int columnIndex = 0; columnIndex < theListView.Columns.Count; columnIndex++)
            {
                ColumnHeader thiscolumd = theListView.Columns[columnIndex];
                // Each column starts at the width of its header text, plus the header image width
                // when both an image index and an image list are set.
                columnWidth[columnIndex] = graphics.MeasureString(thiscolumd.Text, searchFont).Width;


                if (thiscolumd.ImageIndex != -1 && thiscolumd.ImageList != null)
                {
                    columnWidth[columnIndex] += thiscolumd.ImageList.ImageSize.Width;
                }
            }
            
            
            // Accomodate items
            for (int itemIndex = 0; itemIndex < theListView.VirtualListSize; itemIndex++)
            {
                for (int columndIndex = 0; columndIndex < theListView.Columns.Count; columndIndex++)
                {
                    // Each column keeps its widest subitem text; every item needs at least as many
                    // subitems as there are columns, or this index throws.
                    float itemWidth = graphics.MeasureString(theListView.Items[itemIndex].SubItems[columndIndex].Text, searchFont).Width; //this is the item's whole text
                    if (itemWidth > columnWidth[columndIndex])
                    {
                        columnWidth[columndIndex] = itemWidth;
                    }
                }
            }

            // Approximate the margin width
            float sampleTextMeasurement = graphics.MeasureString("MM", searchFont).Width;
            graphics.Dispose();


            // And now we actually change the width of the columns
            for (int columnIndex = 0; columnIndex < theListView.Columns.Count; columnIndex++)
            {
                // Final width is the widest text plus the width of "MM" as padding, truncated to
                // int; e.g. a 40-pixel header, a 95.6-pixel longest entry and a 20-pixel "MM" give
                // 115.
                theListView.Columns[columnIndex].Width = (int)(columnWidth[columnIndex] + sampleTextMeasurement);
            }
        }

        /// <summary>
        /// Moves an item on the ListView
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="currentIndex"></param>
        /// <param name="targetIndex"></param>
        public static void MoveItem(ListView listView, int currentIndex, int targetIndex)
        {
            List<ListViewItem> items = new List<ListViewItem>();


            foreach (ListViewItem item in listView.Items)
            {
                // The moved item is left out first, so targetIndex is its final position, valid
                // from 0 to Count - 1; e.g. moving index 1 to 3 in A,B,C,D,E gives A,C,D,B,E.
                if (item.Index != currentIndex) items.Add(item);
            }

            // The moved item is read here, before the collection is cleared below.
            items.Insert(targetIndex, listView.Items[currentIndex]);

            // The locker holds BeginUpdate for the whole clear and re-add, so the list repaints
            // once, when the locker is disposed.
            using (ListView_UpdateLocker ul = new ListView_UpdateLocker(listView))
            {
                listView.Items.Clear(); //zero the collection
                listView.Items.AddRange(items.ToArray());
            }
        }

        /// <summary>
        /// Moves a ListView Item one space up, if it can be moved.
        /// Returns true if the item can be moved further up, false if it cannot.
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="itemIndex"></param>
        /// <returns></returns>
        public static bool MoveItemUp(ListView listView, int itemIndex)
        {
            if (itemIndex > 0) MoveItem(listView, itemIndex, itemIndex-1);
            // After a move from itemIndex to itemIndex - 1, a further move is possible only if the
            // new index is above 0; e.g. moving index 1 returns false, and index 0 is never moved.
            return itemIndex > 1;
        }

        /// <summary>
        /// Moves a ListView Item one space down, if it can be moved.
        /// Returns true if the item can be moved further down, false if it cannot.
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="itemIndex"></param>
        /// <returns></returns>
        public static bool MoveItemDown(ListView listView, int itemIndex)
        {
            if (itemIndex + 1 < listView.Items.Count) MoveItem(listView, itemIndex, itemIndex + 1);
            // Mirrors MoveItemUp: with 5 items, moving index 3 to 4 returns false because 5 < 5
            // fails, and the last index is left in place.
            return itemIndex + 2 < listView.Items.Count;
        }

        /// <summary>
        /// Finds the column with given columnName in the given ListView. Returns the column index.
        /// </summary>
        /// <param name="ListView"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static int FindColumn(ListView ListView, string columnName)
        {
            // Matching is case-insensitive, through ToUpper on both sides, and returns the first
            // matching header's index or -1 when none matches; a null columnName throws here.
            columnName = columnName.ToUpper();

            foreach (ColumnHeader col in ListView.Columns)
            {
                if (col.Text.ToUpper() == columnName) return col.Index;
            }
            return -1;
        }


        /// <summary>
        /// Adds the data to the given column of the given ListViewItem.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="columnNumber"></param>
        /// <param name="columnData"></param>
        public static void AddColumnToItem(ListViewItem item, int columnNumber, string columnData)
        {
            // Add empty subitems until the target column exists
            while (columnNumber >= item.SubItems.Count)
            {
                item.SubItems.Add("");
            }
            // E.g. an item with 2 subitems and columnNumber 4 gets three empty subitems, at 2, 3
            // and 4, before 4 receives columnData; column 0 sets the item's own text.
            item.SubItems[columnNumber].Text = columnData;
        }

    }
}
