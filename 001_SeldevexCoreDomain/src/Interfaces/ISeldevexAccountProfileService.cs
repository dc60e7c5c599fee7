/*
 * Declares a source for the active account, a record describing an account session with a
 * generation number and cancellation token, and an extension that checks whether a usable
 * signed-in account exists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Domain.Interfaces
{
    public interface ISeldevexAccountProfileService
    {
        Task<SeldevexAccount?> GetActiveAccountAsync();
    }

    /// <summary>
    /// Describes an active Seldevex account session and its generation.
    /// </summary>
    public sealed record SeldevexAccountSession(Guid AccountId,
                                            long Generation,
                                            CancellationToken CancellationToken,
                                            bool IsInvalid = false);

    public static class SeldevexAccountProfileServiceExtensions
    {
        public static async Task<bool> HasSignedInAccountAsync(this ISeldevexAccountProfileService profiles)
        {
            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context.
            var accountInfo = await profiles.GetActiveAccountAsync().ConfigureAwait(false);

            // A missing account, or one with SessionInvalidatedUtc set, counts as not signed in.
            return accountInfo is not null && accountInfo.SessionInvalidatedUtc is null;
        }
    }
}
