using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using JetBrains.Annotations;
using CyreTo.Pinchot;
using NLog;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace CyreTo.Tooling.Ssh;

/// <summary>
/// Represents the result of an SSH command.
/// </summary>
[PublicAPI]
public record SshCommandResult
{
    /// <summary>
    /// The command's exit status.
    /// </summary>
    public int ExitStatus { get; internal set; }

    /// <summary>
    /// The string result of the command.
    /// </summary>
    public string Result { get; internal set; } = string.Empty;

    /// <summary>
    /// The error of the command result. This is an empty string if the <see cref="ExitStatus" /> is 0.
    /// </summary>
    public string Error { get; internal set; } = string.Empty;

    /// <summary>
    /// The actual command string.
    /// </summary>
    public string Command { get; internal set; } = string.Empty;
}

/// <summary>
/// <para>
/// Wrapper around Renci.SshNet.SshClient and SFTP (for uploading and downloading files).
/// This class lets you send commands to the head, update its firmware,
/// and retrieve verification files (file containing the data received by the head).
/// </para>
/// </summary>
[PublicAPI]
public class ScanHeadSshClient : IDisposable
{
    /// <summary>
    /// Source of the key when the local copy is missing.
    /// </summary>
    private const string NimbusKeyPath = @"\\fileserver.example\cyreto\INTERNAL_ONLY\JS50-RSA";

    /// <summary>
    /// The key-based constructors always load the key from this local path.
    /// </summary>
    private static readonly string LocalSshKeyPath = 
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\.ssh\JS50-RSA";
    private readonly SshClient sshClient;
    private readonly SftpClient sftpClient;
    private ShellStream? shellStream;
    private bool disposed;
    private readonly string serialNumber;
    private ScanHeadVersionInformation fwVersion;
    private readonly Decoder shellDecoder = Encoding.UTF8.GetDecoder();
    
    /// <summary>
    /// This event is raised from DataReceived, and StreamDataReceivedEvent exposes it publicly.
    /// </summary>
    internal event EventHandler<string>? StreamDataReceived;

    /// <summary>
    /// Constructor using device information.
    /// </summary>
    /// <param name="info">The device to form an SSH connection with.</param>
    /// <exception cref="ArgumentNullException">Throws when the device information is null.</exception>
    public ScanHeadSshClient(JSDeviceInfo info)
    {
        ArgumentNullException.ThrowIfNull(info);

        // Stored so that IsVersionCompatible can compare against this firmware later.
        fwVersion = new ScanHeadVersionInformation()
        {
            Major = info.FwRevisionMajor,
            Minor = info.FwRevisionMinor,
            Patch = info.FwRevisionPatch
        };
        // Firmware with major version 11 or higher needs key authentication, and older firmware
        // uses a password. The SSH and SFTP clients always share the same credentials.
        var useKey = fwVersion.Major >= 11;
        serialNumber = info.SerialNumber;

        if (useKey)
        {
            // This can throw InvalidOperationException before either client has been created.
            CheckForSshKey();
            var key = new PrivateKeyFile(LocalSshKeyPath);
            sshClient = new SshClient(info.IpAddress, "root", key);
            sftpClient = new SftpClient(info.IpAddress, "root", key);
        }
        else
        {
            sshClient = new SshClient(info.IpAddress, "root", "<ssh-password>");
            sftpClient = new SftpClient(info.IpAddress, "root", "<ssh-password>");
        }
    }
    
    /// <summary>
    /// Constructor using scan head information.
    /// </summary>
    /// <param name="scanHead">The scan head to form an SSH connection with.</param>
    /// <exception cref="ArgumentNullException">Throws when the scan head information is null.</exception>
    public ScanHeadSshClient(ScanHead scanHead)
    {
        ArgumentNullException.ThrowIfNull(scanHead);

        fwVersion = scanHead.Version;
        var useKey = fwVersion.Major >= 11;
        // The serial number is used only in error messages.
        serialNumber = scanHead.SerialNumber.ToString();
        
        if (useKey)
        {
            CheckForSshKey();
            var key = new PrivateKeyFile(LocalSshKeyPath);
            sshClient = new SshClient(scanHead.IpAddress.ToString(), "root", key);
            sftpClient = new SftpClient(scanHead.IpAddress.ToString(), "root", key);
        }
        else
        {
            sshClient = new SshClient(scanHead.IpAddress.ToString(), "root", "<ssh-password>");
            sftpClient = new SftpClient(scanHead.IpAddress.ToString(), "root", "<ssh-password>");
        }
    }

    /// <summary>
    /// Connect to the scan head.
    /// </summary>
    public void Connect()
    {
        // SSH connects first. If the SFTP connect throws, SSH stays connected.
        sshClient.Connect();
        sftpClient.Connect();
    }

    /// <summary>
    /// Disconnect from the scan head.
    /// </summary>
    public void Disconnect()
    {
        sshClient.Disconnect();
        sftpClient.Disconnect();
        
        if (shellStream is not null)
        {
            shellStream.Close();
            shellStream.Dispose();
            shellStream = null;
        }
    }

    /// <summary>
    /// Checks if the scan head is connected.
    /// </summary>
    /// <returns>Is the scan head connected.</returns>
    public bool IsConnected()
    {
        return sshClient.IsConnected && sftpClient.IsConnected;
    }

    /// <summary>
    /// Checks if the SSH key has been copied to this computer.
    /// Copies the key from the network share if it is missing.
    /// </summary>
    /// <exception cref="InvalidOperationException">Throws if the key is missing on the network share.</exception>
    public static void CheckForSshKey()
    {
        // An existing local key is used as it is and is never refreshed from the share.
        if (File.Exists(LocalSshKeyPath))
        {
            return;
        }
        
        if (!File.Exists(NimbusKeyPath))
        {
            throw new InvalidOperationException("The SSH key is missing on fileserver.example!");
        }

        var dir = Path.GetDirectoryName(LocalSshKeyPath);

        // GetDirectoryName returns null or empty for a root path.
        if (string.IsNullOrEmpty(dir))
        {
            throw new InvalidOperationException("Path is not valid: " + LocalSshKeyPath);
        }

        Directory.CreateDirectory(dir);
        // No overwrite flag is passed, so this throws if the file appears between the existence
        // check and the copy.
        File.Copy(NimbusKeyPath, LocalSshKeyPath);
    }

    /// <summary>
    /// Executes the a command from the SSH client.
    /// </summary>
    /// <param name="commandString">The command to execute.</param>
    /// <returns>The <see cref="SshCommandResult"/> with response results.</returns>
    /// <exception cref="InvalidOperationException">Throws if the SSH connection is closed or the command times out.</exception>
    public async Task<SshCommandResult> RunSshCommandAsync(string commandString)
    {
        SshCommand? command = null;
        // Catch order matters: the three filtered exception types derive from SshException and
        // must be caught before it. Every failure leaves as InvalidOperationException, and only
        // the original message is kept.
        try
        {
            command = sshClient.CreateCommand(commandString);
            // Any command that runs longer than 5 seconds is reported as a timeout.
            command.CommandTimeout = TimeSpan.FromSeconds(5);
            await Task.Factory.FromAsync(command.BeginExecute(), command.EndExecute);
            return new SshCommandResult
            {
                ExitStatus = command.ExitStatus ?? -1,
                Result = command.Result,
                Error = command.Error,
                Command = command.CommandText
            };
        }
        catch (Exception e) when (e is SshOperationTimeoutException or SshConnectionException or SshAuthenticationException)
        {
            // Connection Timeout: Scan head is disconnected
            // Command Timeout: Command is taking too long to execute, Example - Firmware Update
            var message = command is null
                ? $"Failed to connect to scan head {serialNumber} (try refreshing scan head list)" +
                  $"\n\nReason: {e.Message}"
                : "Failed to SSH because command \"" + commandString + "\" timed out";
            
            // A null command means CreateCommand itself threw, so the message blames the
            // connection. Once the command exists, all three types are reported as a timeout.
            throw new InvalidOperationException(message);
        }
        catch (SshException e)
        {
            // e.g. failed to run command perms
            throw new InvalidOperationException(
                $"General SSH exception: {e.Message}. Command error: " +
                $"{command?.ExitStatus} ({command?.Error})");
        }
        catch (SocketException e)
        {
            throw new InvalidOperationException("Socket exception: " + e.Message);
        }
        catch (Exception e)
        {
            throw new InvalidOperationException("General exception: " + e.Message);
        }
        finally
        {
            command?.Dispose();
        }
    }

    /// <summary>
    /// Uploads a file from the client's file system to the head's file system via SFTP.
    /// </summary>
    /// <param name="src">The file to upload from the client. i.e. the executable from Visual Studio</param>
    /// <param name="dst">The destination path on the head. typically /home/cyreto/</param>
    /// <returns>Task</returns>
    public Task UploadFileAsync(FileStream src, string dst)
    {
        // The caller owns the stream. It is neither rewound nor disposed here.
        return Task.Factory.FromAsync(sftpClient.BeginUploadFile(src, dst), sftpClient.EndUploadFile);
    }
    
    /// <summary>
    /// Download a file from the scan head.
    /// </summary>
    /// <param name="src">The file on the head. typically a recording in /home/cyreto/recordings</param>
    /// <param name="dst">Save location on this computer.</param>
    /// <returns>Task</returns>
    public Task DownloadFileAsync(string src, FileStream dst)
    {
        return Task.Factory.FromAsync(sftpClient.BeginDownloadFile(src, dst), sftpClient.EndDownloadFile); 
    }

    public string ReadFile(string src) 
    {
        // A missing file returns an empty string, the same as an empty file does.
        return !sftpClient.Exists(src) 
            ? string.Empty 
            : sftpClient.ReadAllText(src);
    }

    /// <summary>
    /// Returns true when the firmware is at or above the given version. With firmware 11.2.0, the
    /// result is true for 11.1.9 and false for 11.2.1.
    /// </summary>
    public bool IsVersionCompatible(int major, int minor, int patch)
    {
        if (fwVersion.Major > major)
        {
            return true;
        }

        if (fwVersion.Major == major)
        {
            if (fwVersion.Minor > minor)
            {
                return true;
            }
            if (fwVersion.Minor == minor && fwVersion.Patch >= patch)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the unmanaged resources used by this instance, and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resource; <c>false</c> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            // The clients are released before the shell stream, which Disconnect closes after them
            // as well.
            sshClient?.Dispose();
            sftpClient?.Dispose();
            shellStream?.Dispose();
        }

        disposed = true;
    }
    
    public event EventHandler<string> StreamDataReceivedEvent
    {
        add => StreamDataReceived += value;
        remove => StreamDataReceived -= value;
    }

    public void OpenShellStream(EventHandler<string> dataCallback)
    {
        // When a stream is already open, the call returns here and the dataCallback passed in is
        // not subscribed.
        if (shellStream is not null)
        {
            return;
        }

        // Only SSH is needed here, so it is connected unless it already is. The keep-alive is set
        // only on this path.
        if (!sshClient.IsConnected)
        {
            sshClient.Connect();
            sshClient.KeepAliveInterval = TimeSpan.FromMinutes(1);
        }

        // Echo is turned off so that commands written to the stream do not come back as received
        // data.
        shellStream = sshClient.CreateShellStream("Tail", 80, 24, 800, 600, 1024,
            new Dictionary<TerminalModes, uint>
            {
                { TerminalModes.ECHO, 0 }
            });

        if (shellStream is null)
        {
            return;
        }

        // A reopen with the same callback keeps one subscription.
        StreamDataReceivedEvent -= dataCallback;
        StreamDataReceivedEvent += dataCallback;
        shellStream.DataReceived += DataReceived;
    }

    public void WriteShellStream(string command)
    {
        shellStream?.WriteLine(command);
    }

    public void CloseShellStream()
    {
        // "exit" is sent before closing so the remote shell ends first. Nothing is sent when no
        // stream is open.
        WriteShellStream("exit");
        shellStream?.Close();
        shellStream?.Dispose();
        shellStream = null;
    }

    private void DataReceived(object? sender, ShellDataEventArgs e)
    {
        // Chunks are passed on whole, so line breaks at chunk edges are kept; the decoder holds a
        // character split across chunks until its last byte arrives.
        var chars = new char[shellDecoder.GetCharCount(e.Data, 0, e.Data.Length)];
        shellDecoder.GetChars(e.Data, 0, e.Data.Length, chars, 0);
        var s = new string(chars);
        StreamDataReceived?.Invoke(this, s);
    }
}
