// Stand-in: lets the HTTP stand-ins play the hosts that are reached over HTTPS (the Nani report
// API). A client behind the proxy setting asks the proxy port for "CONNECT host:443"; the tunnel
// answers 200 and passes the bytes on to the stand-ins' own HTTPS port, whose certificate for
// those hosts is made at start and trusted for the current user.
using System.Buffers;
using System.IO.Pipelines;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Connections;

namespace Stubs.HttpStandIns;

/// <summary>The CONNECT tunnel of the proxy port and the certificate of the HTTPS port.</summary>
public static class TlsTunnel
{
    /// <summary>Makes a certificate for <paramref name="host"/> and puts it, in place of an earlier one, among the current user's trusted roots.</summary>
    public static X509Certificate2 TrustedCertificate(string host)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={host}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName(host);
        request.CertificateExtensions.Add(names.Build());
        using var created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        var certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
        using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        roots.Open(OpenFlags.ReadWrite);
        roots.RemoveRange(roots.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, $"CN={host}", false));
        roots.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
        return certificate;
    }

    /// <summary>Connection middleware: a CONNECT request is tunnelled to 127.0.0.1:<paramref name="tlsPort"/>; any other request goes on to <paramref name="next"/>.</summary>
    public static async Task Handle(ConnectionContext connection, ConnectionDelegate next, Func<int> tlsPort)
    {
        PipeReader input = connection.Transport.Input;
        ReadResult read = await input.ReadAsync();
        string head = Encoding.ASCII.GetString(read.Buffer.ToArray());
        if (!head.StartsWith("CONNECT ", StringComparison.Ordinal))
        {
            input.AdvanceTo(read.Buffer.Start);
            await next(connection);
            return;
        }
        while (!head.Contains("\r\n\r\n"))
        {
            if (read.IsCompleted) return;
            input.AdvanceTo(read.Buffer.Start, read.Buffer.End);
            read = await input.ReadAsync();
            head = Encoding.ASCII.GetString(read.Buffer.ToArray());
        }
        input.AdvanceTo(read.Buffer.GetPosition(head.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4));
        await connection.Transport.Output.WriteAsync("HTTP/1.1 200 Connection established\r\n\r\n"u8.ToArray());
        using var tunnel = new TcpClient();
        await tunnel.ConnectAsync(IPAddress.Loopback, tlsPort());
        NetworkStream stream = tunnel.GetStream();
        await Task.WhenAny(input.CopyToAsync(stream), stream.CopyToAsync(connection.Transport.Output));
    }
}
