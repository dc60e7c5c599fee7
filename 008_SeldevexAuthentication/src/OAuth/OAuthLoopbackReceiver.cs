using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Authentication.OAuth;

/// <summary>
/// A one-shot HTTP listener on <c>127.0.0.1</c> that waits for the browser to return
/// an authorization response and nothing else.
/// </summary>
/// <remarks>
/// <para>
/// The listener accepts a request only when it carries what an OAuth response carries — a
/// <c>state</c>, <c>code</c> or <c>error</c> parameter — so a favicon request, a port scan, or an
/// unrelated local process neither consumes the one-shot redirect nor fails the
/// sign-in. Such requests are answered and ignored, and the wait continues.
/// </para>
/// <para>
/// Unless a provider insists on a fixed port, the port is chosen by the operating system
/// for every request, so concurrent sign-ins cannot collide.
/// </para>
/// </remarks>
internal sealed class OAuthLoopbackReceiver(IExternalLauncher launcher,
                                            IExternalBrowserAuthenticationPresenter presenter)
{
    /// <summary>
    /// An authorization response is a single short request line; anything larger is
    /// not one and is not worth reading into memory.
    /// </summary>
    private const int MaxRequestBytes = 16 * 1024;

    /// <summary>
    /// How long a connected peer may take to send its request line. A port scanner
    /// connects and says nothing; that must not be able to stall the wait.
    /// </summary>
    private static readonly TimeSpan ConnectionReadTimeout = TimeSpan.FromSeconds(10);

    private static readonly ILogger Logger = Log.ForContext<OAuthLoopbackReceiver>();

    /// <param name="fixedPort">
    /// The exact loopback port a provider insists on, or <see langword="null"/> for an ephemeral one.
    /// </param>
    public async Task<Result?> ReceiveAsync(Func<Uri, Uri> authorizationUriFactory,
                                            string expectedState,
                                            string? issuer,
                                            string providerDisplayName,
                                            int? fixedPort,
                                            TimeSpan timeout,
                                            CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A port of 0 asks the operating system for an ephemeral port.
        var listener = new TcpListener(IPAddress.Loopback, fixedPort ?? 0);
        try
        {
            listener.Start();
        }
        catch (SocketException exception)
        {
            // A bind failure, such as a fixed port already in use, is reported as an
            // infrastructure failure rather than a raw socket error.
            throw new OAuthSignInException(OAuthSignInFailureKind.Infrastructure,
                                           "The sign-in could not listen for its redirect on this device.",
                                           exception);
        }

        try
        {
            // The port is read after Start because with a fixed port of 0 the operating system
            // assigns it only then. The redirect URI must name that actual port.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var redirectUri = new Uri($"http://127.0.0.1:{port}/");
            var authorizationUri = authorizationUriFactory(redirectUri);

            using var timeoutCancel = new CancellationTokenSource(timeout);
            using var userCancel = new CancellationTokenSource();
            using var waitCancel = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationToken, timeoutCancel.Token, userCancel.Token);

            IExternalBrowserAuthenticationSession? session = null;
            try
            {
                // The presenter's cancel action cancels userCancel. TryCancel tolerates the source
                // having been disposed after this method returns, in case the action fires late.
                session = presenter is null
                    ? null
                    : await presenter.ShowAsync(
                        new ExternalBrowserAuthenticationRequest(providerDisplayName, authorizationUri),
                        () => TryCancel(userCancel)).ConfigureAwait(false);

                try
                {
                    var launch = await launcher.LaunchUriAsync(authorizationUri, waitCancel.Token)
                                               .ConfigureAwait(false);
                    // A launch reported as Cancelled is mapped onto the same path as a token
                    // cancellation, so the catch below classifies it.
                    if (launch.Status == PlatformOperationStatus.Cancelled)
                    {
                        throw new OperationCanceledException(waitCancel.Token);
                    }

                    // A failed launch is fatal only without a session. With a session, the
                    // presenter is told the launch failed and the wait continues, so the user can
                    // open the URI some other way before the timeout.
                    if (!launch.IsSuccess)
                    {
                        if (session is null)
                        {
                            throw new OAuthSignInException(
                                OAuthSignInFailureKind.Infrastructure,
                                launch.ErrorMessage ?? "The browser could not be opened for sign-in.",
                                null);
                        }

                        await session.NotifyBrowserLaunchFailedAsync().ConfigureAwait(false);
                    }

                    return new Result(await AcceptCallbackAsync(listener,
                                                                expectedState,
                                                                issuer,
                                                                session,
                                                                waitCancel.Token)
                                      .ConfigureAwait(false),
                                      redirectUri);
                }
                catch (OperationCanceledException exception) when (!cancellationToken.IsCancellationRequested)
                {
                    // Only the caller's own token is excluded by the filter, so a cancel from the
                    // caller propagates as a plain OperationCanceledException. A trip of the
                    // internal timer reports Timeout, and anything else (the presenter's cancel or
                    // a Cancelled launch) reports Cancelled.
                    throw timeoutCancel.IsCancellationRequested
                        ? new OAuthSignInException(OAuthSignInFailureKind.Timeout, "The sign-in timed out.", exception)
                        : new OAuthSignInException(OAuthSignInFailureKind.Cancelled, "The sign-in was cancelled.", exception);
                }
            }
            finally
            {
                // The session is disposed on every exit, including failures and timeouts, after
                // the listener has finished its last response.
                if (session is not null)
                {
                    await session.DisposeAsync().ConfigureAwait(false);
                }
            }
        }
        finally
        {
            // The listener serves a single authorization, so it is stopped on every exit.
            listener.Stop();
        }
    }

    private static async Task<string> AcceptCallbackAsync(TcpListener listener,
                                                          string expectedState,
                                                          string? issuer,
                                                          IExternalBrowserAuthenticationSession? session,
                                                          CancellationToken cancellationToken)
    {
        while (true)
        {
            string? query;

            using (var client = await listener.AcceptTcpClientAsync(cancellationToken).ConfigureAwait(false))
            {
                var stream = client.GetStream();

                // Each connection gets its own deadline linked to the overall wait. A silent peer
                // is dropped after ConnectionReadTimeout, while the outer token still ends the
                // whole wait.
                using var readTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                readTimeout.CancelAfter(ConnectionReadTimeout);

                string? target;
                try
                {
                    target = await ReadRequestTargetAsync(stream, readTimeout.Token).ConfigureAwait(false);
                }
                catch (Exception exception) when (exception is IOException or SocketException
                                                              || exception is OperationCanceledException
                                                                 && !cancellationToken.IsCancellationRequested)
                {
                    // A connection that reset or timed out before it said anything is not
                    // the browser's response. Wait for the next one.
                    continue;
                }

                // Only the root path with an OAuth-looking query counts as the redirect. For
                // example, "/favicon.ico" or a bare "/" gets a 404 and the loop keeps waiting for
                // the real response.
                if (target is null || !TrySplitTarget(target, out var path, out query) || path != "/" || !LooksLikeCallback(query))
                {
                    await TryWriteResponseAsync(stream, "404 Not Found", string.Empty, cancellationToken)
                          .ConfigureAwait(false);
                    continue;
                }

                // The session is told only once a request passes the callback filter, so stray
                // requests never change what the presenter shows.
                if (session is not null)
                {
                    await session.NotifyRedirectReceivedAsync().ConfigureAwait(false);
                }

                try
                {
                    // State, and issuer when one is given, are checked against the query here. A
                    // mismatch or an error response throws OAuthSignInException, which ends the
                    // wait instead of being skipped like a stray request.
                    var code = OAuthAuthorizationCallback.ReadCode(query, isAbsoluteRedirect: false, expectedState, issuer);
                    await TryWriteResponseAsync(stream, "200 OK", RenderPage(succeeded: true), cancellationToken)
                          .ConfigureAwait(false);

                    return code;
                }
                catch (OAuthSignInException)
                {
                    // Answer first — the browser tab is left describing the outcome
                    // rather than hanging — then let the failure propagate.
                    await TryWriteResponseAsync(stream, "200 OK", RenderPage(succeeded: false), cancellationToken)
                          .ConfigureAwait(false);
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Reads up to <see cref="MaxRequestBytes"/> of the request and returns the target of
    /// its request line, or <see langword="null"/> when it is not an HTTP/1 GET.
    /// </summary>
    private static async Task<string?> ReadRequestTargetAsync(NetworkStream stream, CancellationToken cancellationToken)
    {
        var buffer = new byte[MaxRequestBytes];
        var length = 0;
        string? requestLine = null;

        // A request that fills all 16 KB without a blank line stops reading here. The request line
        // is still used if its CRLF arrived within the limit.
        while (length < buffer.Length)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(length), cancellationToken).ConfigureAwait(false);
            if (read == 0)
            {
                break;
            }

            length += read;
            // The whole buffer is decoded again after each read because a CRLF may be split across
            // two reads. With at most 16 KB this costs little.
            var text = Encoding.ASCII.GetString(buffer, 0, length);

            // The request line is captured once, from the first CRLF seen. Later reads only extend
            // the buffer toward the blank line that ends the headers.
            requestLine ??= text.IndexOf("\r\n", StringComparison.Ordinal) is >= 0 and var lineEnd
                ? text[..lineEnd]
                : null;

            if (text.Contains("\r\n\r\n", StringComparison.Ordinal))
            {
                break;
            }
        }

        // A peer that closes, or fills the buffer, before any CRLF has no request line. It is
        // answered with a 404 like any other stray request.
        if (requestLine is null)
        {
            return null;
        }

        var parts = requestLine.Split(' ');
        // The request must split into exactly three parts on single spaces. For example, "GET
        // /?code=x&state=y HTTP/1.1" yields the target "/?code=x&state=y", while a HEAD, POST or
        // HTTP/2 preface yields null.
        return parts.Length == 3 && parts[0] == "GET" && parts[2].StartsWith("HTTP/1.", StringComparison.Ordinal)
            ? parts[1]
            : null;
    }

    private static bool TrySplitTarget(string target, out string path, out string query)
    {
        path = string.Empty;
        query = string.Empty;

        if (!target.StartsWith('/'))
        {
            return false;
        }

        var questionMark = target.IndexOf('?');
        path = questionMark < 0 ? target : target[..questionMark];
        query = questionMark < 0 ? string.Empty : target[(questionMark + 1)..];
        return true;
    }

    /// <summary>
    /// Whether the request carries anything at all that an OAuth response would.
    /// </summary>
    private static bool LooksLikeCallback(string query)
        => query.Contains("state=", StringComparison.Ordinal)
           || query.Contains("code=", StringComparison.Ordinal)
           || query.Contains("error=", StringComparison.Ordinal);

    private static async Task TryWriteResponseAsync(NetworkStream stream,
                                                    string status,
                                                    string body,
                                                    CancellationToken cancellationToken)
    {
        // Content-Length counts UTF-8 bytes rather than characters, so any non-ASCII text in the
        // body would still be framed correctly.
        var content = Encoding.UTF8.GetBytes(body);
        var header = Encoding.ASCII.GetBytes(
            $"HTTP/1.1 {status}\r\n" +
            $"Content-Type: text/html; charset=utf-8\r\n" +
            $"Content-Length: {content.Length}\r\n" +
            "Cache-Control: no-store\r\n" +
            "Connection: close\r\n\r\n");

        // The browser may already have moved on, or torn the tab down between asking
        // for the page and us writing it. That is not a sign-in failure — the response
        // arrived — so the loss of the courtesy page is logged and ignored.
        try
        {
            await stream.WriteAsync(header, cancellationToken).ConfigureAwait(false);
            await stream.WriteAsync(content, cancellationToken).ConfigureAwait(false);
            await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException
                                              or SocketException
                                              or OperationCanceledException)
        {
            // The write is skipped without failing the sign-in. By this point the code has already
            // been read, or the failure has already been decided.
            Logger.Debug("The browser closed the sign-in redirect connection before the page was sent.");
        }
    }

    /// <summary>
    /// The page the browser lands on. It is the entire visible record of what
    /// happened once the tab is closed, so it says what the outcome was and leaves
    /// the decision about the failure to the application.
    /// </summary>
    private static string RenderPage(bool succeeded)
    {
        var title = succeeded ? "You're signed in" : "Sign-in did not complete";
        var detail = succeeded
            ? "You can close this tab and return to Seldevex Mail."
            : "Close this tab and return to Seldevex Mail to try again.";

        return "<!doctype html><html lang=\"en\"><head><meta charset=\"utf-8\">"
             + "<meta name=\"viewport\" content=\"width=device-width\"><title>Seldevex Mail</title></head>"
             + "<body style=\"font-family:system-ui,sans-serif;margin:3rem auto;max-width:32rem;padding:0 1rem\">"
             + $"<h1 style=\"font-size:1.4rem\">{title}</h1><p>{detail}</p></body></html>";
    }

    /// <summary>
    /// Cancel may run after the sources have been disposed when the presenter invokes the action
    /// late. That case is ignored.
    /// </summary>
    private static void TryCancel(CancellationTokenSource source)
    {
        try
        {
            source.Cancel();
        }
        catch (ObjectDisposedException)
        { }
    }

    /// <summary>
    /// The response that was delivered: the code the browser carried back, and the
    /// redirect URI the browser was actually sent to.
    /// </summary>
    /// <remarks>
    /// The redirect URI is returned rather than known in advance because the port may be
    /// chosen by the operating system and is part of it.
    /// </remarks>
    public sealed record Result(string Code, Uri RedirectUri);
}
