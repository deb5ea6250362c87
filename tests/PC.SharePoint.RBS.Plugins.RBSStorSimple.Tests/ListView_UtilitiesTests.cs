/*
 * Tests ListView_Utilities on small Details-view lists made by List. In each item the Size column
 * holds the name twice. The tests cover copying one item onto another, moving items by index,
 * finding a column by name, and auto-sizing the first column of a virtual list.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Valnenix.General;
using Xunit;

public class ListView_UtilitiesTests
{
    static ListView List(params string[] items)
    {
        ListView listView = new ListView { View = View.Details };
        listView.Columns.Add("Name");
        listView.Columns.Add("Size");
        foreach (string item in items)
            listView.Items.Add(new ListViewItem(new[] { item, item + item }));
        return listView;
    }

    static string Names(ListView listView) { return string.Concat(listView.Items.Cast<ListViewItem>().Select(i => i.Text)); }

    [Fact]
    public void CopyLeavesSourceItemAlone()
    {
        ListView listView = List("a", "b");
        // Copies item 0 onto item 1 and then edits a subitem of the target. The source still reads
        // "aa", so the copy shares no subitem objects.
        ListView_Utilities.CopyListViewItem(listView.Items[1], listView.Items[0]);
        listView.Items[1].SubItems[1].Text = "changed";
        Assert.Equal(new[] { "a", "aa", "a", "changed" }, new[] { listView.Items[0].Text, listView.Items[0].SubItems[1].Text, listView.Items[1].Text, listView.Items[1].SubItems[1].Text });
    }

    [Fact]
    public void MovesItemsUpAndDown()
    {
        ListView listView = List("A", "B", "C", "D");
        // Moving index 1 down swaps B and C, giving ACBD, and returns true. Moving index 1 up then
        // gives CABD but returns false. Index 3, the last, can't move down, so the order stays as
        // it is.
        Assert.True(ListView_Utilities.MoveItemDown(listView, 1));
        Assert.Equal("ACBD", Names(listView));
        Assert.False(ListView_Utilities.MoveItemUp(listView, 1));
        Assert.Equal("CABD", Names(listView));
        Assert.False(ListView_Utilities.MoveItemDown(listView, 3));
        Assert.Equal("CABD", Names(listView));
    }

    [Theory]
    [InlineData("size", 1)]
    [InlineData("Date", -1)]
    public void FindsColumnIgnoringCase(string name, int index)
    {
        // List() has no items, but its Name and Size columns still exist. So "size" finds index 1,
        // and an unknown name gives -1.
        Assert.Equal(index, ListView_Utilities.FindColumn(List(), name));
    }

    [Fact]
    public void AutoSizesVirtualListToWidestText()
    {
        ListView listView = List();
        string[] rows = { "x", "a much longer name" };
        listView.VirtualMode = true;
        listView.RetrieveVirtualItem += (s, e) => e.Item = new ListViewItem(new[] { rows[e.ItemIndex], "1" });
        listView.VirtualListSize = rows.Length;
        // A virtual list holds no items, so the sizer has to get them through RetrieveVirtualItem.
        // The expected width is the longest text plus the width of "MM", both measured in the
        // list's font.
        ListView_Utilities.ListView_AutoSizer(listView, true);
        using (Graphics graphics = listView.CreateGraphics())
            Assert.Equal((int)(graphics.MeasureString(rows[1], listView.Font).Width + graphics.MeasureString("MM", listView.Font).Width), listView.Columns[0].Width);
    }
}
