using System;
using System.Buffers.Text;
using System.Security.Cryptography;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.PushRelay;
using Seldevex.PushRelay.Socket.Transport;

namespace Seldevex.PushRelay.Socket;

/// <summary>
/// IoC registration for the relay socket client and its coordinator.
/// </summary>
public static class RelaySocketServiceCollectionExtensions
{
	/// <summary>
	/// Options are built once here and registered as a singleton instance, so configure runs at
	/// registration time, not on resolve.
	/// </summary>
	public static IServiceCollection AddSeldevexRelaySocketClient(
		this IServiceCollection services,
		Action<SeldevexRelaySocketOptions> configure = null)
	{
		ArgumentNullException.ThrowIfNull(services, nameof(services));

		var options = new SeldevexRelaySocketOptions();
		configure?.Invoke(options);

		services.AddSingleton(options);
		services.AddSingleton<IRelayHubConnectionFactory, SignalRRelayHubConnectionFactory>();
		// Constructed by hand so the key store can be optional; the last argument is passed as
		// null.
		services.AddSingleton<ISeldevexRelaySocketClient>(provider => new SeldevexRelaySocketClient(
			provider.GetRequiredService<IPushRelayTokenProvider>(),
			provider.GetRequiredService<IPushRelayClient>(),
			provider.GetRequiredService<IPushRelayDeviceIdentityStore>(),
			provider.GetRequiredService<IRelayHubConnectionFactory>(),
			// Optional: resolved with GetService so the graph still builds without a key store.
			provider.GetService<IPushRelaySocketKeyStore>(),
			provider.GetRequiredService<SeldevexRelaySocketOptions>(),
			null));
		// The coordinator shares the single socket client instance registered above.
		services.AddSingleton<IRelaySocketCoordinator>(provider => new RelaySocketCoordinator(
			provider.GetRequiredService<ISeldevexRelaySocketClient>(),
			provider.GetRequiredService<IPushRelayRegistrationService>(),
			provider.GetRequiredService<IPushRelayNotificationHandler>(),
			provider.GetRequiredService<IPreferencesService>(),
			provider.GetRequiredService<IPlatformCapabilities>()));

		return services;
	}
}
