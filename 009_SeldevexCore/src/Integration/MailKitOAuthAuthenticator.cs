using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using MailKit;
using MailKit.Security;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Core.Integration;

/// <summary>
/// The one place that turns a stored OAuth grant into a MailKit authentication.
///
/// Access tokens are obtained from IOAuthTokenService for each authentication and are never stored here.
/// </summary>
public static class MailKitOAuthAuthenticator
{
    /// <summary>
    /// Authenticates <paramref name="client"/> with a SASL OAuth mechanism using a token resolved from
    /// <paramref name="tokenService"/> for <paramref name="tokenKey"/> (an account id, or a setup-session key
    /// for a pre-add authentication).
    ///
    /// Uses OAUTHBEARER when the server lists it in its SASL mechanisms, and XOAUTH2 otherwise.
    /// </summary>
    public static async Task AuthenticateAsync(IMailService client,
                                               string username,
                                               IOAuthTokenService tokenService,
                                               Guid tokenKey,
                                               CancellationToken cancellationToken)
    {
        if (tokenService is null)
        {
            // Say so rather than continuing with an empty username/password pair.
            throw new InvalidOperationException("OAuth sign-in is not available because no OAuth token service is registered.");
        }

        if (tokenKey == Guid.Empty)
        {
            // Account ids and setup-session keys are never the empty Guid, so this is a caller bug - not
            // something to mask with a fallback lookup.
            throw new InvalidOperationException("OAuth sign-in requires an account or setup session key.");
        }

        // Both SASL OAuth mechanisms send the token base64-encoded only, so the session must be encrypted
        // (implicit TLS, or upgraded with STARTTLS) before the token is presented.
        if (!client.IsSecure)
        {
            throw new InvalidOperationException("OAuth sign-in requires an SSL/TLS or STARTTLS connection to the mail server.");
        }

        // The mechanism is chosen once, so the retry below presents the token the same way.
        string mechanismName = SelectMechanism(client);

        // A null username is sent as an empty string.
        string userName = username ?? string.Empty;

        // This first fetch sits outside the try below. An invalid grant here surfaces directly as
        // AuthenticationException and is never retried.
        string accessToken = await GetTokenAsync(() => tokenService.GetAccessTokenAsync(tokenKey, cancellationToken)).ConfigureAwait(false);

        try
        {
            // The catch filter retries only while the connection is still open. If the server
            // dropped it, the exception propagates.
            await client.AuthenticateAsync(CreateMechanism(mechanismName, userName, accessToken), cancellationToken).ConfigureAwait(false);
        }
        catch (AuthenticationException exception) when (client.IsConnected)
        {
            // The server rejected the token. Refresh once and retry; a second rejection propagates unchanged.
            Logger.Information("The server rejected the OAuth token for {TokenKey} ({Reason}). Refreshing once before retrying.",
                               tokenKey,
                               exception.Message);

            // If this refresh fails, its AuthenticationException or IOException propagates with no
            // further attempt.
            accessToken = await GetTokenAsync(() => tokenService.RefreshNowAsync(tokenKey, cancellationToken)).ConfigureAwait(false);
            await client.AuthenticateAsync(CreateMechanism(mechanismName, userName, accessToken), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Runs one access-token acquisition and translates the two grant outcomes into exceptions MailKit callers
    /// already understand: an invalid grant becomes an AuthenticationException, a transient failure an IOException.
    /// </summary>
    private static async Task<string> GetTokenAsync(Func<Task<string>> tokenFactory)
    {
        try
        {
            // Exceptions other than the two grant outcomes pass through unchanged.
            return await tokenFactory().ConfigureAwait(false);
        }
        catch (OAuthGrantInvalidException exception)
        {
            throw new AuthenticationException(exception.Message, exception);
        }
        catch (OAuthTransientException exception)
        {
            throw new IOException("The OAuth issuer could not be reached to obtain a sign-in token.", exception);
        }
    }

    private static string SelectMechanism(IMailService client)
    {
        // OAUTHBEARER wins when the server lists both mechanisms.
        if (client.AuthenticationMechanisms.Contains(OAuthBearerMechanism))
            return OAuthBearerMechanism;

        if (client.AuthenticationMechanisms.Contains(XOAuth2Mechanism))
            return XOAuth2Mechanism;

        // Neither mechanism is advertised; add XOAUTH2 to the client's list and use it.
        client.AuthenticationMechanisms.Add(XOAuth2Mechanism);
        // After the Add, later calls on this client find XOAUTH2 listed and take the branch above.
        return XOAuth2Mechanism;
    }

    private static SaslMechanism CreateMechanism(string mechanismName, string userName, string accessToken)
    {
        // The access token travels as the credential's password, so both mechanisms read it from
        // there.
        NetworkCredential credential = new(userName, accessToken);

        // Any name other than OAUTHBEARER produces XOAUTH2.
        return mechanismName == OAuthBearerMechanism
            ? new SaslMechanismOAuthBearer(credential)
            : new SaslMechanismOAuth2(credential);
    }

    private const string OAuthBearerMechanism = "OAUTHBEARER";
    private const string XOAuth2Mechanism = "XOAUTH2";

    private static readonly ILogger Logger = Log.ForContext(typeof(MailKitOAuthAuthenticator));
}
