/*
 * Checks how parts of a reading are turned into concrete values: times against a fixed clock, free
 * slots around busy intervals, and validation that strips unknown actions, arguments and
 * references. It also covers risk grading of planned actions and the ranking and text matching
 * used to pick candidates. Most tests call static helpers directly with hand-built inputs. Only
 * the policy tests load a DomainIndex, from in-memory queries with one account, an inbox and a
 * trash folder.
 */
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Policy;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Resolve;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Tests;

public class TimeResolverTests
{
    private static readonly FixedClock Clock = new(new DateTime(2026, 12, 18, 10, 7, 0));

    /// <summary>
    /// Wraps a time in a time reference with a fixed id and text; the resolution kind defaults to a
    /// point and is overridden for vague and range cases.
    /// </summary>
    private static AssistantRef TimeRef(AssistantTime time, string by = AssistantRefBy.Point)
        => new("t1", AssistantRefKinds.Time, by, "when", "when", Time: time);

    [Fact]
    public void Point_without_end_lasts_an_hour()
    {
        // Only a start is given, so the end is expected one hour later (15:30 to 16:30), with
        // duration listed as assumed.
        var t = TimeResolver.Resolve(TimeRef(new AssistantTime("2026-12-19T15:30")), Clock);
        Assert.Equal(new DateTime(2026, 12, 19, 15, 30, 0), t.Start);
        Assert.Equal(new DateTime(2026, 12, 19, 16, 30, 0), t.End);
        Assert.Contains("duration", t.Assumed);
        Assert.False(t.AllDay);
    }

    [Fact]
    public void Part_of_day_is_pinned_to_the_working_day()
    {
        // A date with morning is expected to start at the clock's 9:00 working-day start, with the
        // time marked as assumed.
        var t = TimeResolver.Resolve(TimeRef(new AssistantTime("2026-12-19", PartOfDay: "morning")), Clock);
        Assert.Equal(new DateTime(2026, 12, 19, 9, 0, 0), t.Start);
        Assert.Contains("time", t.Assumed);
    }

    [Fact]
    public void Vague_time_already_passed_today_moves_to_tomorrow_and_unknown_stays_vague()
    {
        // At 10:07 the morning has passed, so the expected start is 9:00 the next day and the
        // result is no longer vague. An unrecognised vague word keeps no start and stays vague.
        var morning = TimeResolver.Resolve(TimeRef(new AssistantTime(Vague: "morning"), AssistantRefBy.Vague), Clock);
        Assert.Equal(new DateTime(2026, 12, 19, 9, 0, 0), morning.Start);
        Assert.False(morning.Vague);

        var someday = TimeResolver.Resolve(TimeRef(new AssistantTime(Vague: "someday"), AssistantRefBy.Vague), Clock);
        Assert.Null(someday.Start);
        Assert.True(someday.Vague);
    }

    [Fact]
    public void Backwards_range_is_corrected_and_whole_days_are_all_day()
    {
        // The end of 14:00 lies before the 15:00 start, so it is replaced by start plus one hour
        // (16:00) and marked assumed. Two date-only bounds give an all-day range.
        var backwards = TimeResolver.Resolve(TimeRef(new AssistantTime("2026-12-19T15:00", "2026-12-19T14:00"), AssistantRefBy.Range), Clock);
        Assert.Equal(new DateTime(2026, 12, 19, 16, 0, 0), backwards.End);
        Assert.Contains("end", backwards.Assumed);

        var days = TimeResolver.Resolve(TimeRef(new AssistantTime("2026-12-21", "2026-12-23"), AssistantRefBy.Range), Clock);
        Assert.True(days.AllDay);
    }

    [Fact]
    public void Free_slot_skips_busy_time_and_the_past()
    {
        var now = new DateTime(2026, 12, 18, 10, 7, 0);
        var busy = new[] { new AgentBusyInterval(new DateTime(2026, 12, 18, 10, 0, 0), new DateTime(2026, 12, 18, 11, 40, 0)) };

        // The busy block from 10:00 to 11:40 covers now at 10:07, so the earliest 30-minute slot
        // is expected at 11:45, not at 11:40 itself.
        var earliest = TimeResolver.FindFreeSlot(new SlotRequest(now.Date, now.Date.AddDays(1), 30, false, true, null), busy, now, new TimeOnly(9, 0), new TimeOnly(17, 0));
        Assert.Equal(new DateTime(2026, 12, 18, 11, 45, 0), earliest);

        // With the fourth argument true, the latest fitting hour is wanted; it ends at the 17:00
        // day end and so starts at 16:00.
        var latest = TimeResolver.FindFreeSlot(new SlotRequest(now.Date, now.Date, 60, true, true, null), busy, now, new TimeOnly(9, 0), new TimeOnly(17, 0));
        Assert.Equal(new DateTime(2026, 12, 18, 16, 0, 0), latest);

        // A busy block from 8:00 to 18:00 covers the whole working day, so no slot exists and null
        // is returned.
        var full = new[] { new AgentBusyInterval(now.Date.AddHours(8), now.Date.AddHours(18)) };
        Assert.Null(TimeResolver.FindFreeSlot(new SlotRequest(now.Date, now.Date, 30, false, true, null), full, now, new TimeOnly(9, 0), new TimeOnly(17, 0)));
    }
}

public class ReadingValidatorTests
{
    [Fact]
    public void Unknown_action_argument_and_ref_are_dropped_and_steps_renumbered()
    {
        var reading = new AssistantReading(1, AssistantReadingKinds.Command, "en", null,
        [
            new AssistantStep(1, "FlyToTheMoon", null, null, null, false, null, [], 0.9, null, null),
            new AssistantStep(2, "Archive", "x9", null, null, false, null,
                [new AssistantArg("sender", "r1"), new AssistantArg("colour", null, null, "red"), new AssistantArg("folder", "r404")], 0.9, null, null),
            new AssistantStep(3, "ChangeSetting", null, null, null, false, null, [new AssistantArg("setting", null, null, "darkMode"), new AssistantArg("enabled", null, null, "true")], 0.9, null, null),
        ],
        [new AssistantRef("r1", AssistantRefKinds.Person, AssistantRefBy.Name, "Anna", "anna"), new AssistantRef("r2", "planet", AssistantRefBy.Name, "Mars", "mars")],
        [new AssistantMemoryStatement("r2", "nickname")], null, 0.9);

        // Step 1 has no known action and is dropped, so step 2 is renumbered to 1. Its On value x9
        // is cleared, and its colour and r404 arguments are removed. Step 3 is dropped for lacking
        // a known setting. Ref r2 has an unknown kind and goes, taking the memory statement tied
        // to it. Each removal leaves a text in Problems.
        var result = ReadingValidator.Validate(reading);

        var step = Assert.Single(result.Reading.Steps);
        Assert.Equal(1, step.N);
        Assert.Equal("Archive", step.Action);
        Assert.Null(step.On);
        Assert.Equal(["sender"], step.Args.Select(a => a.Name));
        Assert.Equal(["r1"], result.Reading.Refs.Select(r => r.Id));
        Assert.Empty(result.Reading.Memory);
        Assert.Contains(result.Problems, p => p.Contains("unknown action FlyToTheMoon"));
        Assert.Contains(result.Problems, p => p.Contains("no argument colour"));
        Assert.Contains(result.Problems, p => p.Contains("without a known setting"));
        // ToAction maps a name to AgentAction and throws ArgumentException for an unknown name.
        Assert.Throws<ArgumentException>(() => ReadingValidator.ToAction("FlyToTheMoon"));
    }
}

public class PlanPolicyTests
{
    private static readonly Guid Account = Guid.NewGuid();
    private static readonly Guid Trash = Guid.NewGuid();
    private static readonly Guid Inbox = Guid.NewGuid();

    /// <summary>
    /// Builds the index over one account with a Deleted-type trash folder and an inbox, so policy
    /// can tell which kind of folder a target points at.
    /// </summary>
    private static async Task<DomainIndex> IndexAsync()
    {
        var q = new InMemoryQueries();
        q.Accounts.Add(new MailAccount { Id = Account, Name = "Work", Address = "me@work.example" });
        q.Folders.Add(new MailItemFolder { Id = Trash, MailAccountId = Account, FolderName = "Trash", SpecialFolderType = SpecialFolderType.Deleted });
        q.Folders.Add(new MailItemFolder { Id = Inbox, MailAccountId = Account, FolderName = "Inbox", SpecialFolderType = SpecialFolderType.Inbox });
        return await DomainIndex.LoadAsync(q, CancellationToken.None);
    }

    [Theory]
    [InlineData(AgentAction.MarkRead, 199, RiskLevel.Low)]
    [InlineData(AgentAction.MarkRead, 200, RiskLevel.High)]
    [InlineData(AgentAction.Archive, 99, RiskLevel.Medium)]
    [InlineData(AgentAction.Archive, 100, RiskLevel.High)]
    [InlineData(AgentAction.Delete, 19, RiskLevel.Medium)]
    [InlineData(AgentAction.Delete, 20, RiskLevel.High)]
    [InlineData(AgentAction.SearchMail, 5000, RiskLevel.None)]
    public async Task Count_thresholds_set_risk_and_only_high_asks(AgentAction action, int count, RiskLevel risk)
    {
        // The target is a single account's inbox, which keeps the escalations of the next test out
        // of play.
        var target = new StepTarget.Mails(Account, MailQuery.Empty with { AllFolders = false, FolderIds = [Inbox] });
        var a = PlanPolicy.Assess(action, target, null, count, await IndexAsync());
        Assert.Equal(risk, a.Risk);
        Assert.Equal(risk == RiskLevel.High, a.NeedsConfirmation);
        Assert.False(a.Permanent);
    }

    [Fact]
    public async Task Delete_from_trash_empty_folder_and_cross_account_bulk_are_escalated()
    {
        var index = await IndexAsync();
        // Deleting even one mail from the Deleted-type folder is High, needs confirmation and is
        // permanent; emptying a folder is permanent and needs confirmation too.
        var fromTrash = PlanPolicy.Assess(AgentAction.Delete, new StepTarget.Mails(Account, MailQuery.Empty with { AllFolders = false, FolderIds = [Trash] }), null, 1, index);
        Assert.Equal((RiskLevel.High, true, true), (fromTrash.Risk, fromTrash.NeedsConfirmation, fromTrash.Permanent));

        var empty = PlanPolicy.Assess(AgentAction.EmptyFolder, new StepTarget.Folder(Account, Trash), null, null, index);
        Assert.True(empty.Permanent && empty.NeedsConfirmation);

        // A null account with an empty query spans every account, and at a count of 20 Flag is
        // expected to be High; declining an event response is High at a count of 1.
        var everywhere = PlanPolicy.Assess(AgentAction.Flag, new StepTarget.Mails(null, MailQuery.Empty), null, 20, index);
        Assert.Equal(RiskLevel.High, everywhere.Risk);

        var decline = PlanPolicy.Assess(AgentAction.RespondToEvent, StepTarget.None.Instance, new StepArgs.EventChangeArgs(Response: "Decline"), 1, index);
        Assert.Equal(RiskLevel.High, decline.Risk);
    }
}

public class RankingAndTextMatchTests
{
    /// <summary>
    /// Builds a contact candidate whose id also serves as its display text; exact defaults to
    /// false.
    /// </summary>
    private static Candidate C(string id, double score, bool exact = false) => new(new ItemRef(ItemKind.Contact, null, id), id, null, null, score, exact);

    [Fact]
    public void Decide_resolves_a_clear_winner_asks_on_close_ones_and_reports_none()
    {
        // The duplicate a at 0.5 is folded into the one at 0.9, leaving two ranked candidates.
        // With 0.9 against b's 0.6, a resolves as best.
        var (d, best, ranked) = Ranking.Decide([C("a", 0.9), C("b", 0.6), C("a", 0.5)], 0.8, 0.2);
        Assert.Equal(Decision.Resolved, d);
        Assert.Equal("a", best!.Ref.Id);
        Assert.Equal(2, ranked.Count);

        // 0.9 against 0.8 asks, 1.0 against 0.9 resolves, an equal top pair at 1.0 asks, and no
        // candidates gives None.
        Assert.Equal(Decision.Ask, Ranking.Decide([C("a", 0.9), C("b", 0.8)], 0.8, 0.2).Decision);
        Assert.Equal(Decision.Resolved, Ranking.Decide([C("a", 1.0), C("b", 0.9)], 0.8, 0.2).Decision);
        Assert.Equal(Decision.Ask, Ranking.Decide([C("a", 1.0), C("b", 1.0)], 0.8, 0.2).Decision);
        Assert.Equal(Decision.None, Ranking.Decide([], 0.8, 0.2).Decision);
    }

    [Theory]
    [InlineData("İstanbul Café", "istanbul cafe")]
    [InlineData(null, "")]
    public void Fold_lowercases_and_strips_marks(string? text, string folded) => Assert.Equal(folded, TextMatch.Fold(text!));

    /// <summary>
    /// A full set of words matches in any order for 1.0, and proj as a prefix of project scores
    /// 0.6. A two-letter query scores 0, projects against pro scores 0, while invoices against invo
    /// list scores 0.6.
    /// </summary>
    [Theory]
    [InlineData("project plan", "plan project", 1.0)]
    [InlineData("proj", "project plan", 0.6)]
    [InlineData("pr", "project", 0.0)]
    [InlineData("projects", "pro", 0.0)]
    [InlineData("invoices", "invo list", 0.6)]
    public void NameScore_matches_whole_sets_and_prefixes(string query, string name, double score)
        => Assert.Equal(score, TextMatch.NameScore(TextMatch.Words(query), TextMatch.Words(name)));

    [Fact]
    public void Address_domain_quote_and_concept_checks()
    {
        Assert.True(TextMatch.LooksLikeAddress("anna@example.com"));
        Assert.False(TextMatch.LooksLikeAddress("anna at example.com"));
        Assert.True(TextMatch.LooksLikeDomain("example.com"));
        // Domain returns the part after the at sign in lower case.
        Assert.Equal("example.com", TextMatch.Domain("Anna@Example.COM"));
        // Quoted finds the quoted phrase after folding, so Q3-Report matches q3 report. IsConcept
        // accepts a plain phrase and rejects a URL.
        Assert.True(TextMatch.Quoted("Archive the \"Q3-Report\" mails", "q3 report"));
        Assert.True(TextMatch.IsConcept("my sister"));
        Assert.False(TextMatch.IsConcept("http://x"));
    }
}
