/*
 * Tests the MailKit OAuth sign-in against a local IMAP stub reached over TLS. The tests control
 * the stub's offered SASL mechanisms and accepted tokens, and read back its recorded attempts. A
 * queued fake token service hands out tokens in order and logs each get and refresh. This lets the
 * tests check that the authenticator takes one token, refreshes at most once after a rejection and
 * then retries. Rejections, a revoked grant and an unusable connection must all surface as
 * exceptions, the last before any token is read.
 */
using MailKit.Net.Imap;
using MailKit.Security;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Integration;
using Seldevex.Stubs.ImapOAuthServer;
using Xunit;

namespace Seldevex.Core.Tests;

public class MailKitOAuthAuthenticatorTests
{
    private const string User = "ann@example.com";

    /// <summary>
    /// Hands out the queued tokens: the first from GetAccessTokenAsync, the rest from RefreshNowAsync.
    /// </summary>
    private sealed class QueuedTokenService(params string[] tokens) : IOAuthTokenService
    {
        private readonly Queue<string> _tokens = new(tokens);
        /// <summary>
        /// Records "get" and "refresh" in call order, so tests can assert exactly how many
        /// refreshes the authenticator made.
        /// </summary>
        public List<string> Calls { get; } = [];

        public Task<string> GetAccessTokenAsync(Guid key, CancellationToken cancellationToken = default)
        {
            Calls.Add("get");
            return Task.FromResult(_tokens.Dequeue());
        }

        public Task<string> RefreshNowAsync(Guid key, CancellationToken cancellationToken = default)
        {
            Calls.Add("refresh");
            // Once the queue is empty, a refresh throws OAuthGrantInvalidException, which is how
            // these tests model a revoked grant.
            return _tokens.Count > 0 ? Task.FromResult(_tokens.Dequeue()) : throw new OAuthGrantInvalidException("The grant was revoked.");
        }

        public Task<Seldevex.Core.Domain.Models.Authorization.OAuthSetupSession> SignInAsync(Seldevex.Core.Domain.Entities.Shared.AccountOAuthProfile profile, CancellationToken cancellationToken = default)
            => throw new NotSupportedException();
    }

    private static async Task<ImapClient> ConnectAsync(ImapOAuthServer server)
    {
        // The callback accepts any certificate the local stub presents. SslOnConnect starts TLS
        // during the connect itself, which the authenticator needs before it will read a token.
        var client = new ImapClient { ServerCertificateValidationCallback = (_, _, _, _) => true };
        await client.ConnectAsync("127.0.0.1", server.Port, SecureSocketOptions.SslOnConnect);
        return client;
    }

    [Fact]
    public async Task Signs_in_with_OAUTHBEARER_when_the_server_offers_it()
    {
        // The stub offers both mechanisms, and the single recorded attempt shows the authenticator
        // picks OAUTHBEARER over XOAUTH2. ValidTokens maps each accepted token to its user and is
        // filled before Start.
        await using var server = new ImapOAuthServer("XOAUTH2", "OAUTHBEARER");
        server.ValidTokens["good"] = User;
        server.Start();
        using var client = await ConnectAsync(server);

        await MailKitOAuthAuthenticator.AuthenticateAsync(client, User, new QueuedTokenService("good"), Guid.NewGuid(), CancellationToken.None);

        Assert.True(client.IsAuthenticated);
        Assert.Equal(("OAUTHBEARER", User, "good", true), Assert.Single(server.Attempts));
    }

    [Fact]
    public async Task A_rejected_token_is_refreshed_once_and_the_sign_in_retried()
    {
        await using var server = new ImapOAuthServer("XOAUTH2");
        server.ValidTokens["fresh"] = User;
        server.Start();
        using var client = await ConnectAsync(server);
        // "stale" is not in ValidTokens, so the first attempt is rejected; the refresh then hands
        // out "fresh", which the server accepts.
        var tokens = new QueuedTokenService("stale", "fresh");

        await MailKitOAuthAuthenticator.AuthenticateAsync(client, User, tokens, Guid.NewGuid(), CancellationToken.None);

        Assert.True(client.IsAuthenticated);
        Assert.Equal(["get", "refresh"], tokens.Calls);
        Assert.Equal([("XOAUTH2", "stale", false), ("XOAUTH2", "fresh", true)], server.Attempts.Select(a => (a.Mechanism, a.Token, a.Accepted)));
    }

    [Fact]
    public async Task A_second_rejection_and_a_revoked_grant_surface_as_authentication_failures()
    {
        await using var server = new ImapOAuthServer("XOAUTH2");
        server.Start();

        using (var client = await ConnectAsync(server))
        {
            // No token is valid on this server. After the second rejection the authenticator
            // throws instead of refreshing again, so Calls holds only one get and one refresh.
            var tokens = new QueuedTokenService("stale", "still-stale");
            await Assert.ThrowsAsync<AuthenticationException>(() => MailKitOAuthAuthenticator.AuthenticateAsync(client, User, tokens, Guid.NewGuid(), CancellationToken.None));
            Assert.Equal(["get", "refresh"], tokens.Calls);
        }

        using (var client = await ConnectAsync(server))
        {
            // With a single queued token the refresh throws OAuthGrantInvalidException, and the
            // test expects the caller to see it as MailKit's AuthenticationException.
            await Assert.ThrowsAsync<AuthenticationException>(() => MailKitOAuthAuthenticator.AuthenticateAsync(client, User, new QueuedTokenService("stale"), Guid.NewGuid(), CancellationToken.None));
        }
    }

    [Fact]
    public async Task An_unencrypted_connection_or_a_missing_key_is_refused_before_any_token_is_read()
    {
        var tokens = new QueuedTokenService("good");
        // This client is never connected, so it has no TLS. Both calls must fail with
        // InvalidOperationException before the token service is touched, which the empty Calls
        // list checks.
        using var plain = new ImapClient();

        await Assert.ThrowsAsync<InvalidOperationException>(() => MailKitOAuthAuthenticator.AuthenticateAsync(plain, User, tokens, Guid.NewGuid(), CancellationToken.None));
        await Assert.ThrowsAsync<InvalidOperationException>(() => MailKitOAuthAuthenticator.AuthenticateAsync(plain, User, tokens, Guid.Empty, CancellationToken.None));
        Assert.Empty(tokens.Calls);
    }
}
