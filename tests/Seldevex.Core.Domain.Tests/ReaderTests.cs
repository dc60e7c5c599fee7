/*
 * Checks the reader toolbar and remote-content rules. The layout is a comma-separated list of
 * command names in which a leading minus marks a hidden command; it must round-trip, and parsing
 * must repair unknown or missing entries. CreateMenuItems turns a layout and the message state
 * into built-in and mail-operation menu items. RemoteContentRulePattern normalises rule input and
 * lists a sender's parent domains.
 */
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Menus;
using Seldevex.Core.Domain.Models.Reader;
using Xunit;

namespace Seldevex.Core.Domain.Tests;

public class ReaderTests
{
    [Fact]
    public void Toolbar_layout_round_trips_and_parsing_keeps_saved_order_then_missing_defaults()
    {
        // The default layout lists visible commands first, then hidden ones with a minus.
        Assert.Equal("PopOut,EditorTheme,Reply,ReplyAll,Forward,Archive,Delete,Flag,ReadState,-ReaderView,-SaveAs,-Print,-ViewMessageSource,-Junk,-CreateTask,-CreateEvent",
            ReaderCommandLayout.Serialize(ReaderCommandLayout.CreateDefault()));

        // The minus hides Reply. The unknown name and the number are skipped, the repeated Reply
        // is ignored, and every default missing from the text is appended in default order with
        // its default visibility.
        var parsed = ReaderCommandLayout.Parse("-Reply, Bogus,999,Reply,Delete");

        Assert.Equal(new ReaderCommandLayoutEntry(ReaderCommandAction.Reply, false), parsed[0]);
        Assert.Equal(new ReaderCommandLayoutEntry(ReaderCommandAction.Delete, true), parsed[1]);
        Assert.Equal(ReaderCommandLayout.CreateDefault().Length, parsed.Length);
        Assert.Equal(new ReaderCommandLayoutEntry(ReaderCommandAction.PopOut, true), parsed[2]);
        // Blank text gives the default layout.
        Assert.Equal(ReaderCommandLayout.CreateDefault(), ReaderCommandLayout.Parse(" "));
    }

    [Fact]
    public void Menu_items_follow_the_message_state()
    {
        // IsRead is left false, so the read-state command turns into MarkAsRead.
        var context = new ReaderCommandContext { HasMailItem = true, IsFlagged = true, FolderType = SpecialFolderType.Archive };

        var items = ReaderCommandLayout.CreateMenuItems(ReaderCommandLayout.CreateDefault(), context);

        // The flag is false for visible PopOut and true for hidden ReaderView.
        Assert.Equal(new ReaderBuiltInMenuItem(ReaderCommandAction.PopOut, false), items[0]);
        Assert.Equal(new ReaderBuiltInMenuItem(ReaderCommandAction.ReaderView, true), items.OfType<ReaderBuiltInMenuItem>().Last());
        // The Archive folder turns Archive into UnArchive and a flagged message gets ClearFlag.
        // SaveAs becomes SaveAsEml, which prefers the secondary menu.
        Assert.Equal(
            [MailOperation.Reply, MailOperation.ReplyAll, MailOperation.Forward, MailOperation.UnArchive, MailOperation.SoftDelete, MailOperation.ClearFlag,
             MailOperation.MarkAsRead, MailOperation.SaveAsEml, MailOperation.MoveToJunk, MailOperation.CreateTask, MailOperation.CreateEvent],
            items.OfType<MailOperationMenuItem>().Select(item => item.Operation));
        Assert.True(items.OfType<MailOperationMenuItem>().Single(item => item.Operation == MailOperation.SaveAsEml).IsSecondaryMenuPreferred);
    }

    [Fact]
    public void Without_a_message_only_reader_and_document_commands_remain()
    {
        // Without a message only SaveAs and Print remain as operations when export and print are
        // allowed, next to three built-in items.
        var noMail = ReaderCommandLayout.CreateMenuItems(ReaderCommandLayout.CreateDefault(), new ReaderCommandContext { CanExportPdf = true, CanPrint = true });
        Assert.Equal([MailOperation.SaveAs, MailOperation.Print], noMail.OfType<MailOperationMenuItem>().Select(item => item.Operation));
        Assert.Equal(3, noMail.OfType<ReaderBuiltInMenuItem>().Count());

        // The Junk folder offers MarkAsNotJunk and a read message offers MarkAsUnread, while a
        // draft loses Reply and CreateTask.
        var junkDraft = ReaderCommandLayout.CreateMenuItems(ReaderCommandLayout.CreateDefault(), new ReaderCommandContext { HasMailItem = true, IsDraft = true, IsRead = true, FolderType = SpecialFolderType.Junk });
        var operations = junkDraft.OfType<MailOperationMenuItem>().Select(item => item.Operation).ToList();
        Assert.Contains(MailOperation.MarkAsNotJunk, operations);
        Assert.Contains(MailOperation.MarkAsUnread, operations);
        Assert.DoesNotContain(MailOperation.Reply, operations);
        Assert.DoesNotContain(MailOperation.CreateTask, operations);
    }

    /// <summary>
    /// Angle brackets and a mailto prefix are stripped and text is lowercased. A wildcard or a
    /// leading at sign makes a Domain rule, and a trailing dot is dropped. Invalid input, including
    /// a single-label domain, gives null with kind Address.
    /// </summary>
    [Theory]
    [InlineData("<MailTo:Bob@Example.COM>", "bob@example.com", RemoteContentRuleKind.Address)]
    [InlineData("*.News.Example.com.", "news.example.com", RemoteContentRuleKind.Domain)]
    [InlineData("@example.org", "example.org", RemoteContentRuleKind.Domain)]
    [InlineData("a@b@example.com", null, RemoteContentRuleKind.Address)]
    [InlineData("@localhost", null, RemoteContentRuleKind.Address)]
    [InlineData("bad domain.com", null, RemoteContentRuleKind.Address)]
    [InlineData("x@-..com", null, RemoteContentRuleKind.Address)]
    [InlineData("", null, RemoteContentRuleKind.Address)]
    public void Remote_content_patterns_normalise_to_an_address_or_a_domain(string input, string? expected, RemoteContentRuleKind expectedKind)
    {
        Assert.Equal(expected, RemoteContentRulePattern.Normalize(input, out var kind));
        Assert.Equal(expectedKind, kind);
    }

    [Fact]
    public void Sender_domain_and_its_parent_domains_are_rule_candidates()
    {
        // The domain is the lowercased part after the at sign without a trailing dot, and empty
        // when nothing follows.
        Assert.Equal("mail.example.com", RemoteContentRulePattern.GetDomain("Bob@Mail.Example.com."));
        Assert.Equal(string.Empty, RemoteContentRulePattern.GetDomain("bob@"));
        // Candidates run from the full domain down to two labels, so a single-label host gives
        // none.
        Assert.Equal(["a.b.example.com", "b.example.com", "example.com"], RemoteContentRulePattern.GetDomainCandidates("A.b.example.com."));
        Assert.Empty(RemoteContentRulePattern.GetDomainCandidates("localhost"));
    }
}
