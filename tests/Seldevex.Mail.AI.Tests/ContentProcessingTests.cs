/*
 * Tests the mail content pipeline. The processor turns sender, subject and body into canonical
 * text with quoted history, scripts and URLs removed, cuts it to a UTF-8 byte budget, and hashes
 * it. The projector splits HTML into segments with inline formatting held as numbered markers,
 * validates translations, and renders them back to reader HTML. Further tests cover the sanitizer,
 * scoped HMAC identifiers, reply trimming, link extraction and visible-text extraction.
 */
using System.Security.Cryptography;
using System.Text;
using Seldevex.Mail.AI.Abstractions;
using Seldevex.Mail.AI.Abstractions.Summarization;
using Seldevex.Mail.AI.ContentProcessing;
using Seldevex.Mail.AI.ContentProcessing.Services;

namespace Seldevex.Mail.AI.Tests;

public class ContentProcessingTests
{
    /// <summary>
    /// The HTML mixes a style block, a script, an inline bold, a URL and a gmail_quote quoted
    /// reply, and processing has to handle each of them.
    /// </summary>
    private const string Html =
        "<html><head><style>p{}</style></head><body>" +
        "<p>Hi Anna,</p><p>the <b>report</b> is ready: https://example.com/r/1</p>" +
        "<script>alert(1)</script>" +
        "<div class=\"gmail_quote\"><p>On Monday Bob wrote:</p><p>old text</p></div>" +
        "</body></html>";

    private static readonly MailContentProcessor Processor = new(new HtmlContentSanitizer());

    [Fact]
    public void Prepare_builds_canonical_text_without_quotes_scripts_or_urls_and_hashes_it()
    {
        // A display name containing a comma is quoted in From. The subject is trimmed and its
        // double space collapsed to one.
        var prepared = Processor.Prepare([new MailAddress("anna@example.com", "Anna, Lee")], " Re:  Report ",
            new MailBodyContent(MailBodyFormat.Html, Html), MailContentProfile.Default);

        Assert.Equal("\"Anna, Lee\" <anna@example.com>", prepared.From);
        Assert.StartsWith("From: \"Anna, Lee\" <anna@example.com>\nSubject: Re: Report\nBody: Hi Anna,", prepared.CanonicalText);
        Assert.Contains("report", prepared.Body);
        Assert.DoesNotContain("https://", prepared.CanonicalText);
        Assert.DoesNotContain("old text", prepared.CanonicalText);
        Assert.DoesNotContain("alert", prepared.CanonicalText);
        Assert.False(prepared.WasTruncated);
        // The hash is lowercase hex SHA-256 over the UTF-8 bytes of "v4\n" plus the canonical
        // text, so any change to the prefix or the text changes the hash.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("v4\n" + prepared.CanonicalText))), prepared.ContentHash);
    }

    [Fact]
    public void Prepare_cuts_plain_text_at_the_byte_budget_and_rejects_headers_over_it()
    {
        // Each € takes three UTF-8 bytes, so the 40-byte budget is reached in fewer than 40
        // characters. The "> quoted" line is removed as quoted text.
        var body = new MailBodyContent(MailBodyFormat.PlainText, "Prices: 5 € each, 10 € for two.\n> quoted\nmore");
        var prepared = Processor.Prepare("a@b.c", "S", body, new MailContentProfile(1, 40));

        Assert.True(prepared.WasTruncated);
        Assert.True(Encoding.UTF8.GetByteCount(prepared.CanonicalText) <= 40);
        Assert.DoesNotContain("quoted", prepared.CanonicalText);
        // When From and subject alone exceed the 20-byte budget, Prepare throws. A profile with
        // version 0 is rejected as out of range.
        Assert.Throws<InvalidOperationException>(() => Processor.Prepare("a@b.c", "A long subject line here", body, new MailContentProfile(1, 20)));
        Assert.Throws<ArgumentOutOfRangeException>(() => Processor.Prepare("a@b.c", "S", body, new MailContentProfile(0, 40)));
    }

    [Fact]
    public void Project_translate_and_render_reader_html()
    {
        var result = new MailContentProjector().Project(
            "<p>Hello <b>world</b></p><p>--<br>Anna</p><blockquote class=\"gmail_quote\"><p>Earlier</p></blockquote>",
            MailContentProjectionProfile.Translation);

        // The quote and signature are left out of the segments, so the current message is the only
        // segment. The bold is replaced by numbered ⟦i1⟧ markers, which NormalizedText drops.
        var segment = Assert.Single(result.Projection.Segments);
        Assert.Equal(MailContentSection.CurrentMessage, segment.Section);
        Assert.Equal("Hello ⟦i1⟧world⟦/i1⟧", segment.Text);
        Assert.Equal("Hello world", result.Projection.NormalizedText);

        // Translations are keyed by segment id and must keep the markers, which rendering turns
        // back into the original bold tags. The signature and quoted history appear in collapsed
        // details blocks.
        var translations = new Dictionary<string, string> { [segment.Id] = "Hallo ⟦i1⟧Welt⟦/i1⟧" };
        var reader = result.RenderReaderHtml(translations);
        Assert.StartsWith("<article class=\"seldevex-reader\"><p>Hallo <b>Welt</b></p>", reader);
        Assert.Contains("<details><summary>Signature</summary>", reader);
        Assert.Contains("<details><summary>Quoted history</summary><blockquote>Earlier</blockquote></details>", reader);

        Assert.Contains("<p>Hallo <b>Welt</b></p>", result.ApplyTranslations(translations));

        // The KnowledgeBase profile drops text hidden with display:none.
        var knowledge = new MailContentProjector().Project(
            "<p>Visible <span style=\"display:none\">secret</span></p>", MailContentProjectionProfile.KnowledgeBase);
        Assert.Equal("Visible", knowledge.Projection.NormalizedText);
    }

    /// <summary>
    /// s000001 is the id of the only segment, so s000009 fails as unknown. The other rows lose the
    /// markers, swap their order, or are blank.
    /// </summary>
    [Theory]
    [InlineData("s000009", "Hallo Welt")]
    [InlineData("s000001", "Hallo Welt")]
    [InlineData("s000001", "Hallo ⟦/i1⟧Welt⟦i1⟧")]
    [InlineData("s000001", " ")]
    public void ValidateTranslations_rejects_wrong_ids_lost_or_unbalanced_markers_and_empty_text(string id, string text)
    {
        var result = new MailContentProjector().Project("<p>Hello <b>world</b></p>", MailContentProjectionProfile.Translation);
        Assert.Throws<InvalidOperationException>(() => result.ValidateTranslations(new Dictionary<string, string> { [id] = text }));
    }

    /// <summary>
    /// The third argument is a limit of 5, and this input is over it.
    /// </summary>
    [Fact]
    public void Project_rejects_input_over_the_limit()
        => Assert.Throws<ArgumentOutOfRangeException>(() => new MailContentProjector().Project("<p>12345</p>", MailContentProjectionProfile.Reader, 5));

    [Fact]
    public void Sanitize_drops_active_content_and_gives_a_dequoted_rendering()
    {
        // SecurityCleanText drops the script. DequotedText also removes the gmail_quote block
        // while keeping the message itself.
        var body = new HtmlContentSanitizer().Sanitize(Html, 10_000);
        Assert.DoesNotContain("alert", body.SecurityCleanText);
        Assert.DoesNotContain("old text", body.DequotedText);
        Assert.Contains("Hi Anna,", body.DequotedText);
    }

    [Fact]
    public void Hmac_keys_are_stable_scoped_and_normalized()
    {
        // A 32-byte key is accepted and a 31-byte key is rejected.
        var generator = new HmacIdentifierGenerator(new byte[32]);
        Guid user = Guid.NewGuid(), mailbox = Guid.NewGuid();

        // Keys are deterministic for the same inputs, change with the mailbox, and differ between
        // message keys and folder keys for the same raw id.
        Assert.Equal(generator.MessageKey(user, mailbox, "m1"), generator.MessageKey(user, mailbox, "m1"));
        Assert.NotEqual(generator.MessageKey(user, mailbox, "m1"), generator.MessageKey(user, Guid.NewGuid(), "m1"));
        Assert.NotEqual(generator.MessageKey(user, mailbox, "m1"), generator.FolderKey(user, mailbox, "m1"));
        // Sender addresses are trimmed and lowercased, and a leading @ on a domain is ignored. A
        // key is 43 URL-safe characters, the unpadded base64url length of 32 bytes. A blank id
        // throws ArgumentException.
        Assert.Equal(generator.SenderAddressKey(user, mailbox, "Anna@Example.com "), generator.SenderAddressKey(user, mailbox, "anna@example.com"));
        Assert.Equal(generator.SenderDomainKey(user, mailbox, "@Example.com"), generator.SenderDomainKey(user, mailbox, "example.com"));
        Assert.Matches("^[A-Za-z0-9_-]{43}$", generator.MessageKey(user, mailbox, "m1"));
        Assert.Throws<ArgumentException>(() => generator.MessageKey(user, mailbox, " "));
        Assert.Throws<ArgumentException>(() => new HmacIdentifierGenerator(new byte[31]));
    }

    [Fact]
    public void ReplyContextTrimmer_keeps_the_latest_message_only()
    {
        var trimmer = new ReplyContextTrimmer();
        // A sign-off line and everything after it is cut, as is an "On ... wrote:" line with the
        // quote below it, and null gives an empty string. IsHiddenElement reads a style string and
        // is true when display: none appears among other declarations.
        Assert.Equal("Can you send it?", trimmer.Trim("Can you send it?\r\nBest regards,\r\nAnna"));
        Assert.Equal("Yes.", trimmer.Trim("Yes.\nOn Mon, 1 Dec 2026, Bob wrote:\n> send it"));
        Assert.Equal(string.Empty, trimmer.Trim(null));
        Assert.True(trimmer.IsHiddenElement("color:red; display: none"));
        Assert.False(trimmer.IsHiddenElement("opacity:0.5"));
    }

    [Fact]
    public void UrlFingerprintResolver_lists_html_links_then_new_plain_text_urls()
    {
        var fingerprints = new UrlFingerprintResolver().Resolve(
            "<p><a href=\"https://shop.example/track\"> Track order </a><a href=\"\">x</a></p>",
            "Track: https://shop.example/track, or see www.example.org/help.");

        Assert.Equal(
        [
            new UrlFingerprint { OriginalUrl = "https://shop.example/track", VisibleLabel = "Track order", Source = UrlSource.Html },
            new UrlFingerprint { OriginalUrl = "www.example.org/help", VisibleLabel = "www.example.org/help", Source = UrlSource.PlainText },
        ], fingerprints);
    }

    /// <summary>
    /// Entities are decoded, and the space followed by &amp;nbsp; collapses into a single space.
    /// </summary>
    [Fact]
    public void VisibleTextExtractor_decodes_entities_and_normalizes()
        => Assert.Equal("Tom & Jerry <3", new VisibleTextExtractor().Extract("Tom &amp; Jerry &nbsp;&lt;3"));

    [Fact]
    public void A_CRLF_counts_as_one_line_break()
    {
        // CRLF becomes a single LF, so CRLF and LF bodies give the same content hash.
        Assert.Equal("first line\nsecond line", new VisibleTextExtractor().Extract("first line\r\nsecond line"));
        var crlf = Processor.Prepare("a@b.c", "S", new MailBodyContent(MailBodyFormat.PlainText, "one\r\ntwo"), MailContentProfile.Default);
        var lf = Processor.Prepare("a@b.c", "S", new MailBodyContent(MailBodyFormat.PlainText, "one\ntwo"), MailContentProfile.Default);
        Assert.Equal(lf.ContentHash, crlf.ContentHash);
    }
}
