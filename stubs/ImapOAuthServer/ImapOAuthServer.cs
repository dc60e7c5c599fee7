// Stand-in for an IMAP server with OAuth sign-in (SASL OAUTHBEARER, RFC 7628, and XOAUTH2), for tests and the example.
// It listens on 127.0.0.1 with implicit TLS (a self-signed certificate made at start), answers the few commands a
// client sends around sign-in, and accepts AUTHENTICATE only when the bearer token in the SASL message is one of the
// tokens it was told to accept.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Seldevex.Stubs.ImapOAuthServer;

public sealed class ImapOAuthServer : IAsyncDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly X509Certificate2 _certificate = CreateCertificate();
    private readonly CancellationTokenSource _stop = new();
    private readonly string[] _mechanisms;
    private Task _acceptLoop = Task.CompletedTask;

    /// <param name="mechanisms">The SASL mechanisms advertised, for example "OAUTHBEARER" and "XOAUTH2".</param>
    public ImapOAuthServer(params string[] mechanisms)
    {
        _mechanisms = mechanisms;
    }

    /// <summary>
    /// Tokens that sign in, with the user each belongs to.
    /// </summary>
    public ConcurrentDictionary<string, string> ValidTokens { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Each AUTHENTICATE the server saw: mechanism, user and token, and whether it was accepted.
    /// </summary>
    public ConcurrentQueue<(string Mechanism, string User, string Token, bool Accepted)> Attempts { get; } = new();

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Start()
    {
        _listener.Start();
        _acceptLoop = AcceptLoopAsync();
    }

    private async Task AcceptLoopAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_stop.Token).ConfigureAwait(false);
            }
            catch (Exception) when (_stop.IsCancellationRequested)
            {
                return;
            }

            _ = Task.Run(() => ServeAsync(client));
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        try
        {
            await using var tls = new SslStream(client.GetStream());
            await tls.AuthenticateAsServerAsync(_certificate).ConfigureAwait(false);

            using var reader = new StreamReader(tls, new UTF8Encoding(false), false, 4096, leaveOpen: true);
            await using var writer = new StreamWriter(tls, new UTF8Encoding(false), 4096, leaveOpen: true) { NewLine = "\r\n", AutoFlush = true };

            await writer.WriteLineAsync($"* OK [CAPABILITY {Capabilities()}] Seldevex test IMAP ready").ConfigureAwait(false);

            while (!_stop.IsCancellationRequested && await reader.ReadLineAsync().ConfigureAwait(false) is { } line)
            {
                var parts = line.Split(' ', 3);
                if (parts.Length < 2)
                {
                    await writer.WriteLineAsync("* BAD missing command").ConfigureAwait(false);
                    continue;
                }

                var tag = parts[0];
                switch (parts[1].ToUpperInvariant())
                {
                    case "CAPABILITY":
                        await writer.WriteLineAsync($"* CAPABILITY {Capabilities()}").ConfigureAwait(false);
                        await writer.WriteLineAsync($"{tag} OK CAPABILITY completed").ConfigureAwait(false);
                        break;
                    case "AUTHENTICATE":
                        await AuthenticateAsync(tag, parts.Length > 2 ? parts[2] : string.Empty, reader, writer).ConfigureAwait(false);
                        break;
                    case "LIST":
                        // Any LIST, whatever its reference and pattern and even before sign-in,
                        // gets this one INBOX line; a real IMAP server refuses LIST until
                        // AUTHENTICATE or LOGIN has succeeded, and it matches the pattern against
                        // its own mailboxes.
                        await writer.WriteLineAsync("* LIST (\\HasNoChildren) \"/\" INBOX").ConfigureAwait(false);
                        await writer.WriteLineAsync($"{tag} OK LIST completed").ConfigureAwait(false);
                        break;
                    case "LOGOUT":
                        await writer.WriteLineAsync("* BYE logging out").ConfigureAwait(false);
                        await writer.WriteLineAsync($"{tag} OK LOGOUT completed").ConfigureAwait(false);
                        return;
                    default:
                        // Every command other than these four gets BAD here, NOOP and LOGIN
                        // included, whereas an IMAP4rev1 server carries out NOOP in any state.
                        await writer.WriteLineAsync($"{tag} BAD unknown command").ConfigureAwait(false);
                        break;
                }
            }
        }
        catch (Exception exception) when (exception is IOException or System.Security.Authentication.AuthenticationException or ObjectDisposedException)
        {
            // The client went away.
        }
    }

    private async Task AuthenticateAsync(string tag, string arguments, StreamReader reader, StreamWriter writer)
    {
        var args = arguments.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var mechanism = args.Length > 0 ? args[0].ToUpperInvariant() : string.Empty;

        if (!_mechanisms.Contains(mechanism, StringComparer.OrdinalIgnoreCase))
        {
            await writer.WriteLineAsync($"{tag} NO unsupported mechanism").ConfigureAwait(false);
            return;
        }

        // Without an initial response the client is asked for it.
        var response = args.Length > 1 ? args[1] : null;
        if (response is null)
        {
            await writer.WriteLineAsync("+ ").ConfigureAwait(false);
            response = await reader.ReadLineAsync().ConfigureAwait(false) ?? string.Empty;
        }

        string message;
        try
        {
            message = Encoding.UTF8.GetString(Convert.FromBase64String(response.Trim()));
        }
        catch (FormatException)
        {
            await writer.WriteLineAsync($"{tag} BAD invalid base64").ConfigureAwait(false);
            return;
        }

        var (user, token) = mechanism == "OAUTHBEARER" ? ReadOAuthBearer(message) : ReadXOAuth2(message);
        var accepted = token is not null && ValidTokens.TryGetValue(token, out var owner) && string.Equals(owner, user, StringComparison.OrdinalIgnoreCase);
        Attempts.Enqueue((mechanism, user, token, accepted));

        // On a failed OAUTHBEARER sign-in, RFC 7628 has the server first send a continuation that
        // carries a base64 JSON error and then wait for the client's 0x01 reply before the tagged
        // NO; this stub sends NO at once.
        await writer.WriteLineAsync(accepted
            ? $"{tag} OK [CAPABILITY IMAP4rev1] AUTHENTICATE completed"
            : $"{tag} NO [AUTHENTICATIONFAILED] Invalid credentials").ConfigureAwait(false);
    }

    /// <summary>
    /// RFC 7628: "n,a=user,^Aauth=Bearer token^A^A" (^A is 0x01).
    /// </summary>
    private static (string User, string Token) ReadOAuthBearer(string message)
    {
        var fields = message.Split('\u0001');
        var header = fields[0].Split(',');
        var user = header.FirstOrDefault(part => part.StartsWith("a=", StringComparison.Ordinal))?[2..] ?? string.Empty;
        return (user, BearerOf(fields));
    }

    /// <summary>
    /// XOAUTH2: "user=name^Aauth=Bearer token^A^A".
    /// </summary>
    private static (string User, string Token) ReadXOAuth2(string message)
    {
        var fields = message.Split('\u0001');
        var user = fields.FirstOrDefault(field => field.StartsWith("user=", StringComparison.Ordinal))?[5..] ?? string.Empty;
        return (user, BearerOf(fields));
    }

    private static string BearerOf(IEnumerable<string> fields)
        => fields.FirstOrDefault(field => field.StartsWith("auth=Bearer ", StringComparison.OrdinalIgnoreCase))?["auth=Bearer ".Length..];

    private string Capabilities()
        => "IMAP4rev1 " + string.Join(' ', _mechanisms.Select(mechanism => "AUTH=" + mechanism));

    private static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        _listener.Stop();
        await _acceptLoop.ConfigureAwait(false);
        _certificate.Dispose();
    }
}
