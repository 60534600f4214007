/*
 * Lists, deletes and uploads mapple files on a scan head over SSH, and streams its server log.
 * Each method first connects the client if it is not already connected, then runs shell commands
 * against the remote mapple directory or uploads files into it. Removal and upload check their own
 * work by listing the directory again. On a mismatch they throw MappleTransferException with a
 * details string. RemoveScanHeadMapples reuses GetScanHeadMappleList both to build its delete list
 * and to confirm nothing is left.
 */
using CyreTo.Tooling.Ssh;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CyreTo.Tooling.Extensions;

public static class ScanHeadSshClientExtensions {
    /// <summary>
    /// Remote directory that the list, remove and upload methods all read from or write to.
    /// </summary>
    private const string ScanHeadMapplesPath = "/userdata/vMapples";
    private const string MappleExtension = ".mapple";
    private const string MappleModelFile = "mapple-model.json";


    /// <summary>
    /// Returns one full path per matching file, or an empty array when the command exits non-zero,
    /// as grep does when no line matches.
    /// </summary>
    public static async Task<string[]> GetScanHeadMappleList (this ScanHeadSshClient sshClient) {
        ArgumentNullException.ThrowIfNull (sshClient);
        if (!sshClient.IsConnected ()) {
            sshClient.Connect ();
        }

        string[] results = [];
        // find prints the directory itself and every entry below it, and grep keeps only the lines
        // that match the extension or the model file name.
        SshCommandResult r = await sshClient.RunSshCommandAsync ($"find {ScanHeadMapplesPath} | grep -E '{MappleExtension}|{MappleModelFile}'").ConfigureAwait (false);
        if (r.ExitStatus == 0) {
            // One path per line, so paths containing spaces stay whole.
            results = r.Result.Trim ().Split ('\n');
        }
        return results;
    }

    public static async Task RemoveScanHeadMapples (this ScanHeadSshClient sshClient) {
        ArgumentNullException.ThrowIfNull (sshClient);
        if (!sshClient.IsConnected ()) {
            sshClient.Connect ();
        }
        var existingFileList = await GetScanHeadMappleList (sshClient).ConfigureAwait (false);
        if (existingFileList.Length > 0) {
            // Each path is single-quoted, and any embedded quote becomes '\'' so the shell sees
            // exactly one argument per path; for example a'b becomes 'a'\''b'.
            string rmString = string.Join (" ", existingFileList.Select (f => "'" + f.Replace ("'", "'\\''") + "'"));

            await sshClient.RunSshCommandAsync ($"rm {rmString}").ConfigureAwait (false);

            // Check again to make sure all the mapple are gone
            existingFileList = await sshClient.GetScanHeadMappleList ().ConfigureAwait (false);
            // The exit status of rm is not read, so this second listing alone decides success; any
            // leftover file gives its count in Details.
            if (existingFileList.Length > 0) {
                throw new MappleTransferException ("Error removing mapples from scan head", $"{existingFileList.Length} files still on the device");
            }

        }
    }

    public static async Task UploadMapples (this ScanHeadSshClient sshClient, string captureDirectory) {
        ArgumentNullException.ThrowIfNull (sshClient);
        if (!sshClient.IsConnected ()) {
            sshClient.Connect ();
        }

        // Only the top level of captureDirectory is searched, so mapples in subfolders are not
        // uploaded.
        string[] mapplePaths = Directory.GetFiles (captureDirectory, $"*{MappleExtension}");

        if (!mapplePaths.Any ()) {
            throw new MappleTransferException ("Error uploading mapples to scan head", $"No mapple files could be found in {captureDirectory}.");
        }

        foreach (string mapplePath in mapplePaths) {
            string mappleName = Path.GetFileName (mapplePath);
            // Disposed in the finally block so the local file is released even when the upload
            // throws.
            FileStream uploadStream = File.OpenRead (mapplePath);
            try {
                string uploadPath = ScanHeadMapplesPath + "/" + mappleName;
                await sshClient.UploadFileAsync (uploadStream, uploadPath).ConfigureAwait (false);
            } finally {
                if (uploadStream != null) {
                    await uploadStream.DisposeAsync ();
                }
            }
        }

        string[] results = [];
        // This counts every mapple in the remote directory, including ones left from before.
        // Leftover files make the count differ and cause a throw, so clearing the directory first
        // with RemoveScanHeadMapples avoids that.
        SshCommandResult r = await sshClient.RunSshCommandAsync ($"ls {ScanHeadMapplesPath}/*" + MappleExtension).ConfigureAwait (false); 
        if (r.ExitStatus == 0) {
            results = r.Result.Trim ().Split ('\n');
        }

        // For example, 3 local files with only 2 listed remotely gives "Expected 3, but 2 files
        // were transferred".
        if (results.Length != mapplePaths.Length) {
            throw new MappleTransferException ("Error uploading mapples to scan head.", $"Expected {mapplePaths.Length}, but {results.Length} files were transferred.\n Use Mapple Browser to see if any files were uploaded");
        }
    }

    //This is only to be used zip file downloaded from Scan Manager.
    public static async Task UploadMappleModel (this ScanHeadSshClient sshClient, string captureDirectory) {
        ArgumentNullException.ThrowIfNull (sshClient);

        if (!sshClient.IsConnected ()) {
            sshClient.Connect ();
        }
        string uploadPath = $"{ScanHeadMapplesPath}/{MappleModelFile}";
        string mappleModelPath = captureDirectory + $"/{MappleModelFile}";

        if (!File.Exists (mappleModelPath)) {
            throw new MappleTransferException ("Error uploading mapple model file", $"No mapple model file could be found ({mappleModelPath}). Contact engineering.");
        }

        FileStream uploadStream = File.OpenRead (mappleModelPath);
        try {
            await sshClient.UploadFileAsync (uploadStream, uploadPath).ConfigureAwait (false);

            string result = string.Empty;
            // On success ls echoes the path exactly as given, so the trimmed output must equal
            // uploadPath. An empty result from a failed command also throws.
            SshCommandResult r = await sshClient.RunSshCommandAsync ($"ls {ScanHeadMapplesPath}/{MappleModelFile}").ConfigureAwait (false);
            if (r.ExitStatus == 0) {
                result = r.Result.Trim ();
            }
            if (result != uploadPath) {
                throw new MappleTransferException ("Error uploading mapple model file to scan head.", $"Expected {uploadPath}, but result was {result}. Contact engineering.");
            }
        } finally {
            if (uploadStream != null) {
                await uploadStream.DisposeAsync ();
            }
        }
    }

    /// <summary>
    /// Streams logs for the Scan Server Service to the given callback
    /// </summary>
    /// <param name="sshClient"></param>
    /// <param name="logCallback"></param>
    public static void StreamServerLog (this ScanHeadSshClient sshClient, EventHandler<string> logCallback) {
        ArgumentNullException.ThrowIfNull (sshClient);

        // Shell output goes to logCallback. tail -f keeps sending new lines for as long as the
        // shell stays open, and server.log is resolved against the shell's starting directory.
        sshClient.OpenShellStream (logCallback);
        sshClient.WriteShellStream ($"tail -f server.log");
    }
}
