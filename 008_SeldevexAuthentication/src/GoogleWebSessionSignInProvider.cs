/*
 * Obtains a Google ID token through the native PKCE flow, delegating the browser round trip to a
 * broker. Each call builds a new request and gives the broker only the consent URL and the
 * redirect scheme. It then exchanges the returned callback URI for the token, converting exchange
 * failures into the account service's external sign-in exception.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Authentication;

/// <summary>
/// Obtains a Google ID token for Seldevex Account Google Sign In.
/// </summary>
public sealed class GoogleWebSessionSignInProvider : IGoogleNativeSignInProvider
{
    /// <summary>
    /// Shared by every instance created without its own HttpClient.
    /// </summary>
    private static readonly HttpClient SharedHttpClient = new();
    private ISeldevexAccountBrowserAuthBroker broker;
    private readonly HttpClient _httpClient;
    private readonly string _clientId;

    /// <summary>
    /// Initializes the provider with the desktop authentication broker and HTTP client.
    /// </summary>
    public GoogleWebSessionSignInProvider(
        ISeldevexAccountBrowserAuthBroker broker,
        HttpClient? httpClient = null,
        string? clientId = null)
    {
        this.broker = broker;
        _httpClient = httpClient ?? SharedHttpClient;
        _clientId = clientId ?? "your-google-client-id.apps.googleusercontent.com";
    }

    /// <inheritdoc />
    public async Task<string?> RequestIdTokenAsync(CancellationToken cancellationToken)
    {
        GoogleNativeSignInRequest request = GoogleNativeSignInFlow.CreateRequest(_clientId);

        // State and verifier never leave this method; the broker returns the callback URI, which
        // the exchange validates against them.
        var callbackUri = await broker
            .AuthorizeAsync(request.AuthorizationUri, request.RedirectUri.Scheme, cancellationToken)
            .ConfigureAwait(false);

        // Only the exchange is wrapped. Exceptions from CreateRequest or the broker propagate
        // unchanged, while validation and token errors map to SELDEVEX_EXTERNAL_SIGN_IN_FAILED and
        // network errors to SELDEVEX_SERVICE_UNAVAILABLE.
        try
        {
            return await GoogleNativeSignInFlow
                .ExchangeForIdTokenAsync(_httpClient, request, callbackUri, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (InvalidOperationException ex)
        {
            throw new SeldevexAccountExternalSignInException("SELDEVEX_EXTERNAL_SIGN_IN_FAILED", ex.Message);
        }
        catch (HttpRequestException ex)
        {
            throw new SeldevexAccountExternalSignInException("SELDEVEX_SERVICE_UNAVAILABLE", ex.Message);
        }
    }
}
