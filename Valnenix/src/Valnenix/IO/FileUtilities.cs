using System.IO;
using System.Linq;

namespace Valnenix.IO
{
    /// <summary>File-name helpers for writing exported files.</summary>
    public static class FileUtilities
    {
        private const int MaxPath = 259;
        private const string InvalidFileNameChars = "\\/:*?\"<>|";

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static void DeleteFile(string path)
        {
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }

        /// <summary>Replaces the characters a Windows file name may not hold (and control characters).</summary>
        public static string ReplaceInvalidCharacters(string name, char replacement)
        {
            return Replace(name, replacement, InvalidFileNameChars);
        }

        /// <summary>As ReplaceInvalidCharacters, but keeps the path separators.</summary>
        public static string ReplaceInvalidCharactersExceptPathSeperator(string path, char replacement)
        {
            return Replace(path, replacement, InvalidFileNameChars.Substring(2));
        }

        private static string Replace(string name, char replacement, string invalid)
        {
            return new string((name ?? string.Empty).Select(c => c < 32 || invalid.IndexOf(c) >= 0 ? replacement : c).ToArray());
        }

        public static string CreateCompleteFileName(string folder, string fileName, bool unique, int? startExtra, out int? extraUsed)
        {
            string extension = Path.GetExtension(fileName);
            return CreateCompleteFileName(folder, fileName.Substring(0, fileName.Length - extension.Length), extension, unique, startExtra, out extraUsed);
        }

        /// <summary>
        /// Joins folder, name and extension, cutting the name so the path stays within 259 characters. When unique,
        /// a number "(n)", starting at startExtra, is added before the extension until no file has that name.
        /// </summary>
        public static string CreateCompleteFileName(string folder, string name, string extension, bool unique, int? startExtra, out int? extraUsed)
        {
            extraUsed = startExtra;
            while (true)
            {
                string extra = extraUsed.HasValue ? "(" + extraUsed.Value + ")" : string.Empty;
                string path = Path.Combine(folder, name + extra + extension);
                if (path.Length > MaxPath)
                {
                    int cut = System.Math.Min(name.Length, path.Length - MaxPath);
                    path = Path.Combine(folder, name.Substring(0, name.Length - cut) + extra + extension);
                }
                if (!unique || !File.Exists(path))
                    return path;
                extraUsed = (extraUsed ?? 0) + 1;
            }
        }
    }
}
