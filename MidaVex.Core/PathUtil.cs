using System.IO;
using UnityEditor;
using UnityEngine;

namespace MidaVex.Core
{
    /// <summary>
    /// Project and asset paths for the editor tools: an asset's path from its GUID, the project folder, folder copies.
    /// </summary>
    internal static class PathUtil
    {
        /// <summary>The project folder (the parent of Assets).</summary>
        public static string GetProjectPath()
        {
            return Path.GetFullPath(Path.Combine(Application.dataPath, ".."));
        }

        /// <summary>"Assets/..." path of the asset with this GUID, or an empty string.</summary>
        public static string GetRelativePathFromGuid(string guid)
        {
            return AssetDatabase.GUIDToAssetPath(guid);
        }

        /// <summary>Full path of the asset with this GUID, or an empty string.</summary>
        public static string GetAbsolutePathFromGuid(string guid)
        {
            var relativePath = GetRelativePathFromGuid(guid);
            return string.IsNullOrEmpty(relativePath) ? string.Empty : Path.Combine(GetProjectPath(), relativePath);
        }

        /// <summary>Copies the folder with its subfolders, creating the destination; existing files are replaced when overwrite is set.</summary>
        public static void CopyDirectory(string sourceDir, string destinationDir, bool overwrite)
        {
            var source = new DirectoryInfo(sourceDir);
            if (!source.Exists)
                throw new DirectoryNotFoundException($"Source directory not found: {source.FullName}");

            Directory.CreateDirectory(destinationDir);
            foreach (var file in source.GetFiles())
                file.CopyTo(Path.Combine(destinationDir, file.Name), overwrite);
            foreach (var directory in source.GetDirectories())
                CopyDirectory(directory.FullName, Path.Combine(destinationDir, directory.Name), overwrite);
        }
    }
}
