/*
 * Reads what the sample content database's documents and attachments contain, for every build. The
 * helpers find a list under the single site, load either the list or its Reports folder, and fetch
 * an item by leaf name through ContentDatabaseTests.Row. Document exports an item to a temporary
 * file and returns its bytes. Content rebuilds the expected bytes of the sample's larger files by
 * repeating a phrase.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Valnenix.PowerControls.Types.Enumerations;
using Xunit;

namespace Valnenix.PowerControls.Types.SharePoint.Tests
{
    /// <summary>The content of the sample content database's documents and attachments, read as a program reads it.</summary>
    public class ContentTests
    {
        /// <summary>
        /// A constant, so InlineData attributes can use it.
        /// </summary>
        internal const string SubscriptionEdition = "16.0.14326.20450";

        /// <summary>A phrase repeated to the size: the sample's contents.</summary>
        internal static byte[] Content(string phrase, int size)
        {
            // The phrase is repeated one more time than fits and then cut to size. For example, a
            // 26-character phrase with size 8704 is repeated 8704 / 26 + 1 = 335 times, giving
            // 8710 characters cut to 8704.
            return Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat(phrase, size / phrase.Length + 1)).Substring(0, size));
        }

        internal static SharePointList List(IPowerControlsDataStore store, string title)
        {
            var demo = store.GetChildren(PowerControlsObjectTypes.Content).Single().GetChildren(PowerControlsObjectTypes.Site).Single();
            // Single throws if no list, or more than one list, has this title.
            return demo.GetChildren(PowerControlsObjectTypes.AllLists).Cast<SharePointList>().Single(l => l.DisplayName == title);
        }

        /// <summary>An item of a list's root folder, or of its folder Reports.</summary>
        internal static SharePointItem Item(IPowerControlsDataStore store, string list, string leafName, bool inReports = false)
        {
            SharePointList spList = List(store, list);
            // Reports is taken as the list's only folder and read as a list of its own.
            IPowerControlsList items = inReports ? (IPowerControlsList)spList.GetChildren(PowerControlsObjectTypes.Folder).Single() : spList;
            items.Load();
            return (SharePointItem)items.GetItem(ContentDatabaseTests.Row(items, leafName));
        }

        /// <summary>The document's bytes as ExportNativeFile writes them.</summary>
        internal static byte[] Document(SharePointItem item)
        {
            // A GUID name in the temp folder. The finally block deletes it even if the export
            // throws.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                item.ExportNativeFile(file);
                return File.ReadAllBytes(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("12.0.0.6421")]
        [InlineData("14.0.4762.1000")]
        [InlineData("14.0.7015.1000")]
        [InlineData("15.0.4569.1000")]
        [InlineData("16.0.4351.1000")]
        [InlineData("16.0.10337.12109")]
        [InlineData(SubscriptionEdition)]
        public void ReadsADocumentAnEarlierVersionAndAnAttachment(string build)
        {
            string file = ContentDatabaseTests.MakeContentDatabase(build);
            string saved = file + ".attachment";
            try
            {
                using (IPowerControlsDataStore store = ContentDatabaseTests.Open(file))
                {
                    Assert.Equal(Encoding.ASCII.GetBytes("Welcome aboard, colleagues!"), Document(Item(store, "Shared Documents", "Welcome.txt")));

                    SharePointItem budget = Item(store, "Shared Documents", "Budget.xlsx");
                    budget.Load();
                    // GetItem(0) on a loaded document is its first revision, whose content differs
                    // from the current file.
                    Assert.Equal(Content("Budget 2024, first draft. ", 8704), Document((SharePointItem)budget.GetItem(0)));

                    SharePointItem project = Item(store, "Projects", "2_.000");
                    Assert.Equal(new[] { "Plan.txt" }, project.GetAttachmentNames());
                    // Saved next to the database file, and deleted with it in the finally block.
                    project.SaveAttachment("Plan.txt", saved);
                    Assert.Equal("Move the file shares in three waves; keep a rollback plan.", File.ReadAllText(saved));
                }
            }
            finally
            {
                File.Delete(file);
                File.Delete(saved);
            }
        }

        [Theory]
        [InlineData("12.0.0.6421")]
        [InlineData("14.0.4762.1000")]
        public void AnEarlierVersionOfAListItemHasNoCheckinComment(string build)
        {
            string file = ContentDatabaseTests.MakeContentDatabase(build);
            try
            {
                using (IPowerControlsDataStore store = ContentDatabaseTests.Open(file))
                {
                    SharePointItem project = Item(store, "Projects", "2_.000");
                    project.Load();
                    // Only the two older builds are covered. For them, the first revision of a
                    // list item is expected to have a null check-in comment.
                    Assert.Null(((SharePointItem)project.GetItem(0)).CheckinComment);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
