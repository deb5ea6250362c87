using System;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Xunit;

namespace Valnenix.PowerControls.Types.SharePoint.Tests
{
    public class CopyProviderTests
    {
        [Fact]
        public void ProgressOfACopyReachesTheProcessInfoAndTheAnswerComesBack()
        {
            IProcessProvider provider = SharePointProcessManagerProviderFactory.CreateSharePointProcessManagerProvider(ProcessTypeAndVersion.CopySharePoint2007);
            var info = new SharePointProcessManagerInfo();
            provider.BeginEvent += (s, e) => info.OnProcessBegin(e);
            provider.UpdateEvent += (s, e) => { info.OnProcessUpdate(e); ((CopyUpdateProgressArgs)e).CopyErrorAction = CopyErrorActions.Rename; };
            var progress = (ICopyManagerProviderProgress)provider;

            progress.OnCopyBegin(0, 1, 0, 2, 0, 3, 0);
            CopyErrorActions answer = progress.OnCopyUpdateProgress("sites/a/Docs", "Sub", Guid.NewGuid(), PowerControlsObjectType.Folder, SharePointProcessStatus.CopyCompletedSuccessfully);

            Assert.Equal(CopyErrorActions.Rename, answer);
            Assert.Equal(2, info.InitialNumberOfFolders);
            Assert.Equal(1, info.CopiedNumberOfFolders);
        }
    }
}
