/*
 * Checks RBSCommonSupport's command-line prescan and its deferred OEM path list, which are static
 * state shared across tests.
 */
using System.Linq;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Xunit;

public class RBSCommonSupportTests
{
    [Fact]
    public void PrescanTakesOutRbsOptions()
    {
        // Matching ignores case: each RBS option is removed with its value and the value is
        // lowercased. A "*" value adds no entry, and a final option with no value is left in
        // place.
        var rest = RBSCommonSupport.CommandLineArgumentPrescan(new[] {
            "-db", "-RBSFileStream", "/Data/FS", "x.mdf", "-rbsstorsimple", @"C:\Org=/mnt/New", "-rbsstorsimple", "*", "-rbsfilestream" });
        Assert.Equal(new[] { "-db", "x.mdf", "-rbsfilestream" }, rest);
        Assert.Equal(new[] { "/data/fs" }, RBSCommonSupport.FileStreamArgs);
        var storSimple = Assert.Single(RBSCommonSupport.StorSimpleArgs);
        Assert.Equal(@"c:\org=/mnt/new", storSimple.OrgPathLowerCase + "=" + storSimple.NewPathLowerCase);
    }

    [Fact]
    public void DeferredOEMPathIsKeptBeforeAnyClear()
    {
        RBSCommonSupport.AddPathForDeferredOEMCheck("/data/db.mdf");
        // Last is used because the static list may already hold paths from other tests.
        Assert.Equal("/data/db.mdf", RBSCommonSupport.DeferredOEMPaths.Last());
    }
}
