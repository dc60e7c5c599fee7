/*
 * Performs a one-click unsubscribe from the given info, returning a boolean outcome.
 */
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Reader;

namespace Seldevex.Core.Domain.Interfaces;

public interface IUnsubscriptionService
{
    Task<bool> OneClickUnsubscribeAsync(UnsubscribeInfo info);
}
