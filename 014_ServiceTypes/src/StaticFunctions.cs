/*
 * Builds folder paths under Program Files\Common Files\Microsoft Shared\web server
 * extensions\<number>. For 15, GetTemplateRootPath gives ...\15\TEMPLATE\ and
 * GetCommonResourcesRootPath gives ...\15\Resources\ with backslashes turned into
 * Path.DirectorySeparatorChar.
 */
using System;
using System.IO;

namespace Service.Types
{
  public static class StaticFunctions
  {
    public static string GetTemplateRootPath(int subPath)
    {
      return Path.Combine(Path.Combine(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Common Files\Microsoft Shared\web server extensions"), string.Format("{0}", subPath)), @"TEMPLATE\");
    }

    public static string GetCommonResourcesRootPath(int version)
    {
      return Path.Combine(Path.Combine(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Common Files\Microsoft Shared\web server extensions"), string.Format("{0}", version)), @"Resources\").Replace('\\', Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Uses only Major, so a Version of 15.0.4569.1000 maps to the folder 15; a null version throws
    /// NullReferenceException.
    /// </summary>
    public static string GetCommonResourcesRootPath(Version version)
    {
      return GetCommonResourcesRootPath(version.Major);
    }
  }
}
