/*
 * Maps each provider type to the one module registered for it. The factory runs only on first use,
 * and the lookup is built from its list at that point, so a duplicate type throws at that first
 * call rather than at construction. Find, Get and GetTraits share the lookup and differ only in
 * how an unknown type is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Accounts;
using Seldevex.Services.Interfaces;

namespace Seldevex.Core.Providers;

public sealed class MailProviderRegistry : IMailProviderRegistry
{
    private readonly Lazy<IReadOnlyList<IMailProviderModule>> _modules;
    private readonly Lazy<Dictionary<MailProviderType, IMailProviderModule>> _byType;

    public MailProviderRegistry(Func<IEnumerable<IMailProviderModule>> modules)
    {
        ArgumentNullException.ThrowIfNull(modules);

        // PublicationOnly lets concurrent first callers each run the factory while only one result
        // is kept; a thrown exception is not cached, so the next access tries again.
        _modules = new Lazy<IReadOnlyList<IMailProviderModule>>(
            () => modules().ToList(),
            System.Threading.LazyThreadSafetyMode.PublicationOnly);

        _byType = new Lazy<Dictionary<MailProviderType, IMailProviderModule>>(
            () => BuildLookup(_modules.Value),
            System.Threading.LazyThreadSafetyMode.PublicationOnly);
    }

    public IReadOnlyList<IMailProviderModule> Modules => _modules.Value;

    public IMailProviderModule? Find(MailProviderType providerType)
    {
        return _byType.Value.TryGetValue(providerType, out IMailProviderModule? module)
            ? module
            : null;
    }

    public IMailProviderModule Get(MailProviderType providerType)
    {
        return Find(providerType)
            ?? throw new NotSupportedException(Translator.Exception_UnsupportedProvider);
    }

    public MailProviderTraits GetTraits(MailProviderType providerType)
    {
        return Find(providerType)?.Traits ?? MailProviderTraits.None;
    }

    private static Dictionary<MailProviderType, IMailProviderModule> BuildLookup(IReadOnlyList<IMailProviderModule> modules)
    {
        Dictionary<MailProviderType, IMailProviderModule> lookup = [];
        foreach (IMailProviderModule module in modules)
        {
            // TryAdd fails on a repeated ProviderType, so two modules for one type stop the lookup
            // from being built.
            if (!lookup.TryAdd(module.ProviderType, module))
            {
                throw new InvalidOperationException($"More than one provider module is registered for {module.ProviderType}.");
            }
        }

        return lookup;
    }
}
