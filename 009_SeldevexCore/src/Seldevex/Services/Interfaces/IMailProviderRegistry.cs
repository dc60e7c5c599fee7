using System.Collections.Generic;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Accounts;

namespace Seldevex.Services.Interfaces;

/// <summary>
/// The registered mail provider modules, looked up by provider type.
/// </summary>
public interface IMailProviderRegistry
{
    IReadOnlyList<IMailProviderModule> Modules { get; }

    IMailProviderModule? Find(MailProviderType providerType);

    IMailProviderModule Get(MailProviderType providerType);

    MailProviderTraits GetTraits(MailProviderType providerType);
}
