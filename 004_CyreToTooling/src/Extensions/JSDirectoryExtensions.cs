using System.IO;

namespace CyreTo.Tooling.Extensions;

/// <summary>
/// Directory extensions that provide additional capabilities for copying or moving files when
/// the destination is a remote location or requires time.
/// </summary>
public static class JSDirectoryExtensions
{
    /// <summary>
    /// Method of copying directories across a network drive. This method is intended for
    /// network drives that don't have firewall issues. A zip/unzip approach is faster but won't work across
    /// sites.
    /// </summary>
    public static void CopyToNetworkDrive(string srcDir, string dstDir)
    {
        // Only files in the top level of srcDir are copied; subfolders are skipped, and existing
        // files in dstDir are overwritten.
        if (!Directory.Exists(dstDir))
        {
            Directory.CreateDirectory(dstDir);
        }

        // copy all the files from the source directory to the destination directory
        foreach (string srcFilePath in Directory.GetFiles(srcDir))
        {
            string filename = Path.GetFileName(srcFilePath);
            string dstFilePath = Path.Combine(dstDir, filename);
            File.Copy(srcFilePath, dstFilePath, true);
        }
    }

    /// <summary>
    /// Method of moving directories across a network drive. This method is intended for
    /// network drives that don't have firewall issues. A zip/unzip approach is faster but won't work across
    /// sites.
    /// </summary>
    public static void MoveToNetworkDrive(string srcDir, string dstDir)
    {
        // Files are copied before the source folder is deleted, so a copy failure throws and the
        // source stays.
        CopyToNetworkDrive(srcDir, dstDir);
        // Subfolders are moved too, before the source folder is deleted with them.
        foreach (string subDir in Directory.GetDirectories(srcDir))
        {
            MoveToNetworkDrive(subDir, Path.Combine(dstDir, Path.GetFileName(subDir)));
        }

        // cleanup source files after a successful copy.
        Directory.Delete(srcDir, true);
    }
}
