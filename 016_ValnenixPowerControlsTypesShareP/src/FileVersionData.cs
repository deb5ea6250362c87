using System.Reflection;
using System.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Provides file version data.
    /// </summary>
    public class FileVersionData
    {
       /// <summary>
       /// Gets short version info for a supplied assembly.
       /// </summary>
       public static string GetShortVersionInfo(Assembly assembly)
       {
           string[] largeVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion.Split('.');
           string shortVersionInfo = largeVersionInfo[0] + "." + largeVersionInfo[1];
           if (largeVersionInfo[2] != "0")
           {
               shortVersionInfo = shortVersionInfo + "." + largeVersionInfo[2];
           }

           return shortVersionInfo;
       }
    }
}
