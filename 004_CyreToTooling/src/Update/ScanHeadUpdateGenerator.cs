using System.Formats.Tar;
using System.IO.Compression;
using System.Text.Json;
using System.Text.RegularExpressions;
using FluentFTP;

namespace CyreTo.Tooling.Update;

/// <summary>
/// Makes scan head updates from the firmware FTP server, where each version is a folder named as
/// <see cref="UpdateVersion.Version"/> names it (16.2.3, 17.1.0-nightly, 17.1.0-prerelease).
/// </summary>
public sealed partial class ScanHeadUpdateGenerator : UpdateGenerator
{
    [GeneratedRegex(@"^(\d+)\.(\d+)\.(\d+)(?:-(nightly|prerelease))?$")]
    private static partial Regex VersionFolder();

    /// <summary>
    /// Lists the versions on the server, newest first; nightly and prerelease builds only when
    /// <paramref name="includeDevFirmware"/> is set.
    /// </summary>
    public override IReadOnlyCollection<UpdateVersion> GetUpdateVersions(bool includeDevFirmware)
    {
        var versions = new List<UpdateVersion>();
        foreach (FtpListItem item in FtpService.GetListing("/").Where(i => i.Type == FtpObjectType.Directory))
        {
            Match match = VersionFolder().Match(item.Name);
            if (!match.Success)
            {
                continue;
            }
            var version = new UpdateVersion
            {
                Major = int.Parse(match.Groups[1].Value),
                Minor = int.Parse(match.Groups[2].Value),
                Patch = int.Parse(match.Groups[3].Value),
                IsNightly = match.Groups[4].Value == "nightly",
                IsPrerelease = match.Groups[4].Value == "prerelease",
                FtpPath = item.FullName
            };
            if (includeDevFirmware || !(version.IsNightly || version.IsPrerelease))
            {
                versions.Add(version);
            }
        }
        return versions.OrderByDescending(v => v).ToList();
    }

    /// <summary>
    /// Fetches the version's files, adds meta.json (the version and the head it is made for) and
    /// packs them into one gzip tar archive, the update.
    /// </summary>
    private protected override async Task<string> GenerateUpdateImplAsync(UpdateVersion version)
    {
        if (!FtpService.DirectoryExists(version.FtpPath))
        {
            throw new UpdateException($"Update {version} not found on the server ({version.FtpPath}).", UpdateExceptionReason.FileNotFound);
        }

        var files = FtpService.GetListing(version.FtpPath).Where(i => i.Type == FtpObjectType.File).ToList();
        string work = Directory.CreateTempSubdirectory("update-").FullName;
        BeginProgressUpdate(progressCallback, files.Count);
        foreach (FtpListItem file in files)
        {
            token.ThrowIfCancellationRequested();
            await Task.Run(() => FtpService.DownloadFile(Path.Combine(work, file.Name), file.FullName), token).ConfigureAwait(false);
            SendProgressUpdate(progressCallback);
        }

        var meta = new ScanHeadUpdateMeta
        {
            VersionMajor = version.Major,
            VersionMinor = version.Minor,
            VersionPatch = version.Patch,
            SerialNumber = SerialNumber,
            MacAddress = MacAddress
        };
        await File.WriteAllTextAsync(Path.Combine(work, "meta.json"), JsonSerializer.Serialize(meta), token).ConfigureAwait(false);

        string updatePath = Path.Combine(Path.GetTempPath(), $"JS50_{version}_{SerialNumber}.update");
        await using (var archive = new GZipStream(File.Create(updatePath), CompressionLevel.Optimal))
        {
            await TarFile.CreateFromDirectoryAsync(work, archive, false, token).ConfigureAwait(false);
        }
        Directory.Delete(work, true);
        EndProgressUpdate(progressCallback);
        return updatePath;
    }
}
