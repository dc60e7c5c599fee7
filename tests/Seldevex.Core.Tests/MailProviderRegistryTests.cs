/*
 * Tests the provider registry, which builds its module list lazily from a factory and looks up
 * modules and their traits by provider type. The tests cover present types, absent types, and a
 * factory that returns the same type twice.
 */
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Accounts;
using Seldevex.Core.Providers;
using Seldevex.Services.Interfaces;
using Xunit;

namespace Seldevex.Core.Tests;

public class MailProviderRegistryTests
{
    /// <summary>
    /// Positional record properties satisfy the module interface, so tests can build modules
    /// inline.
    /// </summary>
    private sealed record Module(MailProviderType ProviderType, MailProviderTraits Traits) : IMailProviderModule;

    [Fact]
    public void Finds_modules_and_traits_by_provider_type()
    {
        var gmail = new Module(MailProviderType.Gmail, new MailProviderTraits { AnswersInvitationsThroughProvider = true });
        // Office365 has no module here. The asserts show Find returns null for it, GetTraits falls
        // back to the shared MailProviderTraits.None instance, and Get throws
        // NotSupportedException.
        var registry = new MailProviderRegistry(() => [gmail, new Module(MailProviderType.Outlook, MailProviderTraits.None)]);

        Assert.Equal(2, registry.Modules.Count);
        Assert.Same(gmail, registry.Find(MailProviderType.Gmail));
        Assert.Same(gmail, registry.Get(MailProviderType.Gmail));
        Assert.True(registry.GetTraits(MailProviderType.Gmail).AnswersInvitationsThroughProvider);
        Assert.Null(registry.Find(MailProviderType.Office365));
        Assert.Same(MailProviderTraits.None, registry.GetTraits(MailProviderType.Office365));
        Assert.Throws<NotSupportedException>(() => registry.Get(MailProviderType.Office365));
    }

    [Fact]
    public void Modules_are_read_on_first_use_and_a_repeated_type_fails_every_lookup()
    {
        var reads = 0;
        var registry = new MailProviderRegistry(() =>
        {
            reads++;
            return [new Module(MailProviderType.Gmail, MailProviderTraits.None), new Module(MailProviderType.Gmail, MailProviderTraits.None)];
        });

        // Zero reads after construction proves the factory is deferred. Two Gmail modules make
        // even an Outlook lookup throw, and the count of one shows the factory is not called again
        // after the failure.
        Assert.Equal(0, reads);
        Assert.Throws<InvalidOperationException>(() => registry.Find(MailProviderType.Gmail));
        Assert.Throws<InvalidOperationException>(() => registry.GetTraits(MailProviderType.Outlook));
        Assert.Equal(1, reads);
    }
}
