using Microsoft.Extensions.DependencyInjection;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Authentication.OAuth
{
    public static class OAuthServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the OAuth 2.1 authentication services.
        /// </summary>
        public static IServiceCollection AddSeldevexOAuth(this IServiceCollection services)
        {
            // The protocol client is a singleton, and it keeps no per-instance state because its
            // HttpClient is static.
            services.AddSingleton<IOAuthProtocolClient, OAuthProtocolClient>();

            services.AddSingleton<IOAuthTokenService>(provider => new OAuthTokenService(
                provider.GetRequiredService<IOAuthProtocolClient>(),
                provider.GetRequiredService<IOAuthTokenStore>(),
                () => provider.GetService<IOAuthBrowserBroker>(),
                () => provider.GetService<IExternalLauncher>(),
                () => provider.GetService<IExternalBrowserAuthenticationPresenter>(),
                AllowsLoopbackRedirect(provider)));

            services.AddTransient<IOAuthIssuerDiscoveryService>(provider => new OAuthIssuerDiscoveryService(
                provider.GetRequiredService<IKnownImapProviderCatalog>(),
                provider.GetRequiredService<IOAuthProtocolClient>(),
                AllowsLoopbackRedirect(provider)));

            return services;
        }

        // Loopback redirects are allowed unless the platform's capabilities say otherwise.
        private static bool AllowsLoopbackRedirect(System.IServiceProvider provider)
        {
            // Without an IPlatformCapabilities service, loopback redirects default to allowed.
            return provider.GetService<IPlatformCapabilities>()?.OAuthLoopbackRedirect ?? true;
        }
    }
}
