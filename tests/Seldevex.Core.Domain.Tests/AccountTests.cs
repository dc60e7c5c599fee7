/*
 * Checks the account helpers through xUnit. The tests cover grouping mail accounts into
 * merged-inbox layout entries and flattening them back, group colour and icon lookup, provider
 * recognition from domains and host names, and setup helpers for local IMAP accounts, Exchange
 * routes and initial sync cut-offs. Each test builds its inputs inline. The only shared piece is
 * the Account factory, which gives every account a fresh Guid so that equality checks compare
 * distinct instances.
 */
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Extensions;
using Seldevex.Core.Domain.Models.Accounts;
using Xunit;

namespace Seldevex.Core.Domain.Tests;

public class AccountTests
{
    /// <summary>
    /// A non-null group id places the account in that merged inbox; null leaves it as a standalone
    /// row.
    /// </summary>
    private static MailAccount Account(string name, Guid? group = null) => new() { Id = Guid.NewGuid(), Name = name, MergedInboxId = group };

    [Fact]
    public void Layout_places_a_group_at_its_first_member_and_flattens_back_in_row_order()
    {
        var group = new MergedInbox { Id = Guid.NewGuid(), Name = "Work" };
        var a = Account("A", group.Id);
        var b = Account("B");
        var c = Account("C", group.Id);

        // The second inbox has no members, and the expected names show that it produces no entry
        // at all.
        var entries = AccountLayoutBuilder.Build([a, b, c], [group, new MergedInbox { Id = Guid.NewGuid(), Name = "Empty" }]);

        // A and C share the group, so the group entry takes A's position as the first row and C is
        // absorbed into it instead of appearing after B.
        Assert.Equal(["Work", "B"], entries.Select(entry => entry.Name));
        Assert.Equal([a, c], entries[0].Children.Select(child => child.Account));
        // Flatten emits a group's children in place before later rows, so the input order A, B, C
        // comes back as A, C, B.
        Assert.Equal([a, c, b], AccountLayoutBuilder.Flatten(entries));
    }

    [Fact]
    public void Layout_keeps_accounts_of_unknown_groups_and_the_first_of_repeated_groups()
    {
        var id = Guid.NewGuid();
        var orphan = Account("Orphan", Guid.NewGuid());
        var member = Account("Member", id);

        // The first account points at a group id with no matching inbox, and both lists contain
        // nulls and two inboxes sharing one id; nulls are skipped and the first inbox with a
        // repeated id wins.
        var entries = AccountLayoutBuilder.Build([orphan, null!, member], [new MergedInbox { Id = id, Name = "First" }, new MergedInbox { Id = id, Name = "Second" }, null!]);

        Assert.Equal(["Orphan", "First"], entries.Select(entry => entry.Name));
        // An account whose group is unknown stays a plain account entry rather than being dropped.
        Assert.Equal(AccountLayoutEntryKind.Account, entries[0].Kind);
        // Null collections on both sides give an empty layout instead of throwing.
        Assert.Empty(AccountLayoutBuilder.Build(null!, null!));
    }

    [Fact]
    public void Group_colours_and_icons_resolve_names_hex_glyphs_and_stored_values()
    {
        // Colour names match case-insensitively and normalise to their canonical casing, and the
        // theme flag selects a different hex value for the same colour.
        Assert.Equal("Teal", AccountGroupColors.Normalize("teal"));
        Assert.Equal("#2DD4BF", AccountGroupColors.GetHex("TEAL", isDarkTheme: true));
        Assert.Equal("#0F766E", AccountGroupColors.GetHex("Teal", isDarkTheme: false));
        Assert.Equal(Translator.AccountGroupColor_Teal, AccountGroupColors.GetDisplayName("teal"));
        // An unknown colour name falls back to the default display name, while a blank name yields
        // no hex value.
        Assert.Equal(Translator.AccountGroupColor_Default, AccountGroupColors.GetDisplayName("Chartreuse"));
        Assert.Null(AccountGroupColors.GetHex(" ", true));

        Assert.Equal(SeldevexIconGlyph.Cart, AccountGroupIcons.GetGlyph(AccountGroupIcon.Cart));
        // The display name need not match the enum member's name: Briefcase is shown with the Work
        // text.
        Assert.Equal(Translator.AccountGroupIcon_Work, AccountGroupIcons.GetDisplayName(AccountGroupIcon.Briefcase));
        Assert.Equal(AccountGroupIcon.Home, AccountGroupIcons.FromStoredValue((int)AccountGroupIcon.Home));
        // A null stored value and an undefined one such as 999 both fall back to PeopleLink, and
        // an undefined enum value also gets the linked-people display name.
        Assert.Equal(AccountGroupIcon.PeopleLink, AccountGroupIcons.FromStoredValue(null));
        Assert.Equal(AccountGroupIcon.PeopleLink, AccountGroupIcons.FromStoredValue(999));
        Assert.Equal(Translator.AccountGroupIcon_LinkedPeople, AccountGroupIcons.GetDisplayName((AccountGroupIcon)999));
    }

    /// <summary>
    /// Domains are trimmed, lowercased and lose a trailing dot before lookup. Regional variants of
    /// a consumer domain are included, but a domain that only begins with a consumer label does not
    /// match, and an empty domain gives null.
    /// </summary>
    [Theory]
    [InlineData("gmail.com", MailProviderType.Gmail)]
    [InlineData(" GoogleMail.com. ", MailProviderType.Gmail)]
    [InlineData("msn.com", MailProviderType.Outlook)]
    [InlineData("outlook.com", MailProviderType.Outlook)]
    [InlineData("hotmail.co.uk", MailProviderType.Outlook)]
    [InlineData("live.example.com", null)]
    [InlineData("outlook.example.co.uk", null)]
    [InlineData("", null)]
    public void Consumer_domains_map_to_their_provider(string domain, MailProviderType? expected)
        => Assert.Equal(expected, KnownMailHosts.GetConsumerProvider(domain));

    [Fact]
    public void Mx_imap_and_exchange_hosts_are_recognised_by_suffix()
    {
        // MX lookup ignores case and a trailing dot and matches by suffix; the notgoogle case
        // shows that the suffix must start at a label boundary.
        Assert.Equal(MailProviderType.Gmail, KnownMailHosts.GetHostedMailProviderByMx("ASPMX.L.GOOGLE.COM."));
        Assert.Equal(MailProviderType.Outlook, KnownMailHosts.GetHostedMailProviderByMx("contoso-com.mail.protection.outlook.com"));
        Assert.Null(KnownMailHosts.GetHostedMailProviderByMx("notgoogle.com"));
        Assert.True(KnownMailHosts.IsMailFilterHost("mx1.pphosted.com"));
        Assert.Equal(MailProviderType.Gmail, KnownMailHosts.GetProviderByImapHost("imap.gmail.com"));
        Assert.Null(KnownMailHosts.GetProviderByImapHost("imap.fastmail.com"));
        Assert.True(KnownMailHosts.IsExchangeOnlineHost("outlook.office365.com"));
        // A null host is not treated as an Exchange Online host.
        Assert.False(KnownMailHosts.IsExchangeOnlineHost(null));
    }

    [Fact]
    public void Setup_helpers_build_local_accounts_detect_modern_auth_and_cut_off_sync_ranges()
    {
        // A local-only account grants calendar access only when the calendar mode supports it. It
        // never grants mail access or appends to Sent, and it reports IMAP4 with 5 concurrent
        // clients.
        var local = ImapAccountSetupData.CreateLocalOnly("Home", ImapCalendarSupportMode.CalDav);
        Assert.True(local.IsCalendarAccessGranted);
        Assert.False(local.IsMailAccessGranted);
        Assert.False(local.ShouldAppendMessagesToSentFolder);
        Assert.Equal(CustomIncomingServerType.IMAP4, local.ServerInformation!.IncomingServerType);
        Assert.Equal(5, local.ServerInformation.MaxConcurrentClients);
        Assert.False(ImapAccountSetupData.CreateLocalOnly("Home", ImapCalendarSupportMode.NotSupportedByAccount).IsCalendarAccessGranted);

        // Modern auth needs both the ModernAuthAvailable capability and a non-blank authority URL;
        // the next two cases fail on a whitespace authority and on an Unknown capability.
        Assert.True(new ExchangeRouteDetails("https://mail.example.com/EWS/Exchange.asmx", new ExchangeAuthProbeResult(ExchangeAuthCapability.ModernAuthAvailable, "https://login.example.com/")).IsModernAuth);
        Assert.False(new ExchangeRouteDetails("https://mail.example.com/EWS/Exchange.asmx", new ExchangeAuthProbeResult(ExchangeAuthCapability.ModernAuthAvailable, " ")).IsModernAuth);
        Assert.False(new ExchangeRouteDetails("https://mail.example.com/EWS/Exchange.asmx", new ExchangeAuthProbeResult(ExchangeAuthCapability.Unknown, "https://login.example.com/")).IsModernAuth);

        // Three months back from the 31st clamps to the 28th of the shorter month and keeps the
        // time of day; one year keeps day and time, and Everything gives no cut-off.
        var now = new DateTime(2026, 5, 31, 8, 0, 0, DateTimeKind.Utc);
        Assert.Equal(new DateTime(2026, 2, 28, 8, 0, 0, DateTimeKind.Utc), InitialSynchronizationRange.ThreeMonths.ToCutoffDateUtc(now));
        Assert.Equal(new DateTime(2025, 5, 31, 8, 0, 0, DateTimeKind.Utc), InitialSynchronizationRange.OneYear.ToCutoffDateUtc(now));
        Assert.Null(InitialSynchronizationRange.Everything.ToCutoffDateUtc(now));
    }
}
