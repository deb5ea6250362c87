/*
 * Declares one method that builds an MsDbFileInfo from a list of files, a key file path and a key
 * pass.
 */
using System.Collections.Generic;

namespace Valnenix.PowerControls.Types.SQL.DbFile
{
    public interface IMsDbFileInfoProvider
    {
        MsDbFileInfo GetInfo(List<string> files, string keyFilepath, string keyPass);
    }
}
