/*
 * Drives agent sessions end to end, with an in-memory domain in place of real mail data. Each test
 * builds accounts, folders, contacts, mails and calendars in an InMemoryQueries, opens a session
 * through AgentRuntime, and sends requests whose reading is supplied ready-made in PreRead. It
 * then checks the turn that comes back: a plan, a clarification, a message or nothing. Several
 * tests chain calls on one session, so the order matters: HandleAsync, then AnswerAsync,
 * ConfirmAsync or ReportAsync, then a follow-up request that relies on what the session kept.
 */
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Tests;

public class SessionTests
{
    /// <summary>
    /// Every runtime here gets a FixedClock set to this instant, so results never depend on the
    /// wall clock.
    /// </summary>
    private static readonly DateTime Now = new(2026, 12, 18, 10, 0, 0);
    /// <summary>
    /// Static, so every test in the class shares the same account and inbox ids; the tests only
    /// compare against these fields, never against literal ids.
    /// </summary>
    private static readonly Guid AccountId = Guid.NewGuid();
    private static readonly Guid InboxId = Guid.NewGuid();

    private static InMemoryQueries Domain(params AgentContact[] contacts)
    {
        // Builds the minimum domain: one account called "Work" with one Inbox folder, plus
        // whatever contacts the test passes in. With no arguments, the domain has no contacts.
        var q = new InMemoryQueries();
        q.Accounts.Add(new MailAccount { Id = AccountId, Name = "Work", Address = "me@work.example", Order = 0 });
        q.Folders.Add(new MailItemFolder { Id = InboxId, MailAccountId = AccountId, FolderName = "Inbox", SpecialFolderType = SpecialFolderType.Inbox });
        q.Contacts.AddRange(contacts);
        return q;
    }

    /// <summary>
    /// InitializeAsync is awaited before OpenSession. Tests that need a prompter or extra setup
    /// repeat this sequence inline instead of calling this helper.
    /// </summary>
    private static async Task<IAgentSession> OpenAsync(InMemoryQueries q)
    {
        var runtime = new AgentRuntime(new NoReader(), q, new InMemoryBrainStorage(), new FixedClock(Now));
        await runtime.InitializeAsync(CancellationToken.None);
        return runtime.OpenSession();
    }

    /// <summary>"&lt;action&gt; the mails from &lt;name&gt;" as the reading layer would return it.</summary>
    private static AgentRequest MailsFrom(string action, string name, string? text = null) => new(
        text ?? $"{action} the mails from {name}",
        PreRead: new AssistantReading(1, AssistantReadingKinds.Command, "en", null,
            [new AssistantStep(1, action, null, null, null, false, null, [new AssistantArg("sender", "r1")], 0.9, null, $"{action} mails from {name}")],
            [new AssistantRef("r1", AssistantRefKinds.Person, AssistantRefBy.Name, name, name.ToLowerInvariant())],
            null, null, 0.9));

    /// <summary>
    /// Each mail is only a (sender, folder) pair, all placed in the Inbox. The count added here is
    /// what a step's EstimatedCount is checked against.
    /// </summary>
    private static void AddMails(InMemoryQueries q, string from, int count)
    {
        for (var i = 0; i < count; i++) q.Mails.Add((from, InboxId));
    }

    /// <summary>
    /// Anna has 3 mails and Bob has 4, so an EstimatedCount of 3 shows that only the named sender's
    /// mails were counted. The single step resolves the "sender" argument through ref r1 to Anna's
    /// address.
    /// </summary>
    [Fact]
    public async Task Typed_request_with_reading_resolves_to_plan_naming_the_sender()
    {
        var q = Domain(new AgentContact(null, "anna@example.com", "Anna", true));
        AddMails(q, "anna@example.com", 3);
        AddMails(q, "bob@example.com", 4);
        var session = await OpenAsync(q);

        var turn = await session.HandleAsync(MailsFrom("MarkRead", "Anna"), CancellationToken.None);

        var plan = Assert.IsType<AgentTurn.Plan>(turn).Resolved;
        var step = Assert.Single(plan.Steps);
        Assert.Equal(AgentAction.MarkRead, step.Action);
        var target = Assert.IsType<StepTarget.Mails>(step.Target);
        Assert.Equal(["anna@example.com"], target.Query.SenderAddresses);
        Assert.Equal(3, step.EstimatedCount);
        // MarkRead does not need confirmation, in contrast to the Delete test below.
        Assert.False(plan.NeedsConfirmation);
    }

    [Fact]
    public async Task Ambiguous_person_asks_and_the_answer_gives_the_plan()
    {
        // Both contacts match the name "Anna", so the person cannot be resolved and the session
        // asks instead of guessing.
        var q = Domain(
            new AgentContact(null, "anna.smith@example.com", "Anna Smith", false),
            new AgentContact(null, "anna.jones@example.com", "Anna Jones", false));
        var session = await OpenAsync(q);

        var turn = await session.HandleAsync(MailsFrom("Archive", "Anna"), CancellationToken.None);

        var clarify = Assert.IsType<AgentTurn.Clarify>(turn).Clarification;
        Assert.Equal(ClarificationKind.PickPerson, clarify.Kind);
        Assert.Equal(2, clarify.Options.Count);
        // The open question is the same instance the turn returned, and it stays on the session
        // until answered.
        Assert.Same(clarify, session.PendingClarification);

        // Each option's Ref.Id is the contact's address; the answer is made with the option's Key,
        // not with the address.
        var jones = clarify.Options.Single(o => o.Ref.Id == "anna.jones@example.com");
        var answered = await session.AnswerAsync(ClarificationAnswer.Pick(clarify.Id, jones.Key), CancellationToken.None);

        var step = Assert.Single(Assert.IsType<AgentTurn.Plan>(answered).Resolved.Steps);
        Assert.Equal(AgentAction.Archive, step.Action);
        Assert.Equal(["anna.jones@example.com"], Assert.IsType<StepTarget.Mails>(step.Target).Query.SenderAddresses);
        // Answering clears the pending clarification. This is why the repeated answer below finds
        // no open question.
        Assert.Null(session.PendingClarification);

        // An answer to a question no longer open is ignored.
        Assert.IsType<AgentTurn.Nothing>(await session.AnswerAsync(ClarificationAnswer.Pick(clarify.Id, jones.Key), CancellationToken.None));
    }

    [Fact]
    public async Task Destructive_step_asks_for_confirmation_and_confirm_keeps_the_accepted_step()
    {
        // There are 25 mails from the sender. The Delete step is rated High risk, so the plan
        // needs confirmation.
        var q = Domain(new AgentContact(null, "news@shop.example", "Shop", false));
        AddMails(q, "news@shop.example", 25);
        var session = await OpenAsync(q);

        var plan = Assert.IsType<AgentTurn.Plan>(await session.HandleAsync(MailsFrom("Delete", "Shop"), CancellationToken.None)).Resolved;

        var step = Assert.Single(plan.Steps);
        Assert.Equal(RiskLevel.High, step.Risk);
        Assert.True(plan.NeedsConfirmation);

        // Accepting step 1 gives back a plan with the same id. A second confirmation with no
        // accepted steps yields Nothing.
        var confirmed = await session.ConfirmAsync(new PlanConfirmation(plan.Id, [1]), CancellationToken.None);
        Assert.Equal(plan.Id, Assert.IsType<AgentTurn.Plan>(confirmed).Resolved.Id);
        Assert.IsType<AgentTurn.Nothing>(await session.ConfirmAsync(new PlanConfirmation(plan.Id, []), CancellationToken.None));

        // Rejecting the first step of a chain drops every step that follows from it.
        var chain = new AgentRequest("find the shop's mails, delete them, then mark them read", PreRead: new AssistantReading(1, AssistantReadingKinds.Command, "en", null,
            [new AssistantStep(1, "SearchMail", null, null, null, false, null, [new AssistantArg("sender", "r1")], 0.9, null, "find mails from Shop"),
             new AssistantStep(2, "Delete", null, new AssistantStepLink(1, "items"), null, false, null, [], 0.9, null, "delete them"),
             new AssistantStep(3, "MarkRead", null, new AssistantStepLink(2, "items"), null, false, null, [], 0.9, null, "mark them read")],
            [new AssistantRef("r1", AssistantRefKinds.Person, AssistantRefBy.Name, "Shop", "shop")],
            null, null, 0.9));
        // Steps 2 and 3 link to the items of steps 1 and 2, so DependsOn reads null, 1, 2.
        var chained = Assert.IsType<AgentTurn.Plan>(await session.HandleAsync(chain, CancellationToken.None)).Resolved;
        Assert.Equal([null, 1, 2], chained.Steps.Select(s => s.DependsOn));
        // Step 1 is rejected by accepting only 2 and 3. Step 2 depends on 1 and step 3 depends on
        // 2, so both fall with it and nothing remains to run.
        Assert.IsType<AgentTurn.Nothing>(await session.ConfirmAsync(new PlanConfirmation(chained.Id, [2, 3]), CancellationToken.None));
    }

    [Fact]
    public async Task Report_closes_the_turn_and_an_undo_acts_on_what_it_touched()
    {
        // The outcome reported below carries item refs m1 and m2, which the session keeps as what
        // the plan touched.
        var q = Domain(new AgentContact(null, "anna@example.com", "Anna", true));
        AddMails(q, "anna@example.com", 2);
        var session = await OpenAsync(q);
        var plan = Assert.IsType<AgentTurn.Plan>(await session.HandleAsync(MailsFrom("Archive", "Anna"), CancellationToken.None)).Resolved;

        ItemRef[] touched = [new(ItemKind.Mail, AccountId, "m1"), new(ItemKind.Mail, AccountId, "m2")];
        // Reporting closes the turn for this plan. The undo that follows has no steps or refs of
        // its own, only the Undo discourse flag.
        await session.ReportAsync(new PlanOutcome(plan.Id, [new StepOutcome(1, StepStatus.Done, touched)]), CancellationToken.None);

        var undo = new AgentRequest("undo that", PreRead: new AssistantReading(1, AssistantReadingKinds.Command, "en", null, [], [], null,
            new AssistantDiscourse(Undo: true), 0.9));
        var step = Assert.Single(Assert.IsType<AgentTurn.Plan>(await session.HandleAsync(undo, CancellationToken.None)).Resolved.Steps);

        Assert.Equal(AgentAction.Undo, step.Action);
        // The undo step targets exactly the two reported item refs, not a new mail query.
        Assert.Equal(touched, Assert.IsType<StepTarget.MailItems>(step.Target).Items);
    }

    /// <summary>
    /// Refused reasons map to message kinds: "outOfScope" and "standingRule" have their own kinds,
    /// and any other reason becomes NotUnderstood. In every case the gloss "no" is carried through
    /// unchanged.
    /// </summary>
    [Theory]
    [InlineData("outOfScope", AgentMessageKind.OutOfScope)]
    [InlineData("standingRule", AgentMessageKind.StandingRuleRefused)]
    [InlineData("whatever", AgentMessageKind.NotUnderstood)]
    public async Task Refused_reading_gives_a_message(string reason, AgentMessageKind kind)
    {
        var session = await OpenAsync(Domain());
        var turn = await session.HandleAsync(new AgentRequest("fly me to the moon", PreRead: AssistantReading.Refused(reason, "no")), CancellationToken.None);

        var message = Assert.IsType<AgentTurn.Message>(turn);
        Assert.Equal(kind, message.Kind);
        Assert.Equal("no", message.Gloss);
    }

    [Fact]
    public async Task Stated_default_is_remembered_and_decides_the_calendar_of_a_new_event()
    {
        // Team is the primary calendar and Personal is not. The event landing in Personal shows
        // that the remembered default outweighs the primary flag.
        var q = Domain();
        var personal = new Seldevex.Core.Domain.Entities.Calendar.AccountCalendar { Id = Guid.NewGuid(), AccountId = AccountId, Name = "Personal" };
        q.Calendars.Add(new Seldevex.Core.Domain.Entities.Calendar.AccountCalendar { Id = Guid.NewGuid(), AccountId = AccountId, Name = "Team", IsPrimary = true });
        q.Calendars.Add(personal);
        // Same setup as OpenAsync, kept inline so that the calendars can be added first.
        var runtime = new AgentRuntime(new NoReader(), q, new InMemoryBrainStorage(), new FixedClock(Now));
        await runtime.InitializeAsync(CancellationToken.None);
        var session = runtime.OpenSession();

        // A Teach reading whose memory statement makes ref s1 (the user) default to container c1
        // (the Personal calendar) for "events". It is answered with a Remembered message, not a
        // plan.
        var teach = new AgentRequest("put my events in Personal", PreRead: new AssistantReading(1, AssistantReadingKinds.Teach, "en", null, [],
            [new AssistantRef("s1", AssistantRefKinds.Self, AssistantRefBy.Self, "my", "me"),
             new AssistantRef("c1", AssistantRefKinds.Container, AssistantRefBy.Name, "Personal", "personal", Props: new AssistantRefProps(Type: AssistantContainerTypes.Calendar))],
            [new AssistantMemoryStatement("s1", "default", Object: "c1", Value: "events", Basis: "stated", SaidAs: "put my events in Personal")],
            null, 0.9));
        var remembered = Assert.IsType<AgentTurn.Message>(await session.HandleAsync(teach, CancellationToken.None));
        Assert.Equal(AgentMessageKind.Remembered, remembered.Kind);

        var create = new AgentRequest("lunch tomorrow at noon", PreRead: new AssistantReading(1, AssistantReadingKinds.Command, "en", null,
            [new AssistantStep(1, "CreateEvent", null, null, null, false, null, [new AssistantArg("title", "t1"), new AssistantArg("start", "w1")], 0.9, null, "lunch")],
            [new AssistantRef("t1", AssistantRefKinds.Content, AssistantRefBy.Dictated, "lunch", "lunch", Content: new AssistantContent("dictated", "Lunch")),
             new AssistantRef("w1", AssistantRefKinds.Time, AssistantRefBy.Point, "tomorrow at noon", "tomorrow at noon", Time: new AssistantTime("2026-12-19T12:00"))],
            null, null, 0.9));
        // The CreateEvent step has a title and a start but names no calendar, so the calendar
        // comes from the stated default.
        var step = Assert.Single(Assert.IsType<AgentTurn.Plan>(await session.HandleAsync(create, CancellationToken.None)).Resolved.Steps);

        var args = Assert.IsType<StepArgs.EventArgs>(step.Args);
        Assert.Equal(personal.Id, args.CalendarId);
        Assert.Equal("Lunch", args.Title);
        Assert.Equal(new DateTime(2026, 12, 19, 12, 0, 0), args.Start);
        // The start at noon, with no end given, ends at 13:00, one hour later.
        Assert.Equal(new DateTime(2026, 12, 19, 13, 0, 0), args.End);
    }

    /// <summary>
    /// Records every proposal it is shown and always answers true, so an empty Shown list means no
    /// proposal reached the prompter.
    /// </summary>
    private sealed class RecordingPrompter : IAgentPrompter
    {
        public List<BrainProposal> Shown { get; } = [];
        public Task<bool> ProposeAsync(BrainProposal proposal, CancellationToken ct) { Shown.Add(proposal); return Task.FromResult(true); }
    }

    [Fact]
    public async Task An_answered_proposal_is_no_longer_pending_nor_shown_again()
    {
        // Two accounts each have one calendar, and neither calendar is primary, so creating an
        // event has no single obvious calendar.
        var q = Domain();
        var home = Guid.NewGuid();
        q.Accounts.Add(new MailAccount { Id = home, Name = "Home", Address = "me@home.example", Order = 1 });
        q.Calendars.Add(new Seldevex.Core.Domain.Entities.Calendar.AccountCalendar { Id = Guid.NewGuid(), AccountId = AccountId, Name = "Team" });
        q.Calendars.Add(new Seldevex.Core.Domain.Entities.Calendar.AccountCalendar { Id = Guid.NewGuid(), AccountId = home, Name = "Family" });
        var prompter = new RecordingPrompter();
        var runtime = new AgentRuntime(new NoReader(), q, new InMemoryBrainStorage(), new FixedClock(Now), prompter);
        await runtime.InitializeAsync(CancellationToken.None);
        // The session is cast to the concrete AgentSession to use PendingProposals and
        // AnswerProposalAsync.
        var session = (AgentSession)runtime.OpenSession();

        var create = new AgentRequest("lunch tomorrow at noon", PreRead: new AssistantReading(1, AssistantReadingKinds.Command, "en", null,
            [new AssistantStep(1, "CreateEvent", null, null, null, false, null, [new AssistantArg("title", "t1"), new AssistantArg("start", "w1")], 0.9, null, "lunch")],
            [new AssistantRef("t1", AssistantRefKinds.Content, AssistantRefBy.Dictated, "lunch", "lunch", Content: new AssistantContent("dictated", "Lunch")),
             new AssistantRef("w1", AssistantRefKinds.Time, AssistantRefBy.Point, "tomorrow at noon", "tomorrow at noon", Time: new AssistantTime("2026-12-19T12:00"))],
            null, null, 0.9));
        var turn = await session.HandleAsync(create, CancellationToken.None);
        // Any clarification is answered with its first option until a plan comes back. The test
        // does not depend on how many questions are asked.
        while (turn is AgentTurn.Clarify clarify)
            turn = await session.AnswerAsync(ClarificationAnswer.Pick(clarify.Clarification.Id, clarify.Clarification.Options[0].Key), CancellationToken.None);
        var plan = Assert.IsType<AgentTurn.Plan>(turn).Resolved;

        // Resolving the event leaves proposals on the session. Each one is declined, and after
        // that none is pending.
        Assert.NotEmpty(session.PendingProposals);
        foreach (var proposal in session.PendingProposals)
            await session.AnswerProposalAsync(proposal, false, CancellationToken.None);
        Assert.Empty(session.PendingProposals);

        // The step is reported as done. The prompter must then see nothing, so a declined proposal
        // is not offered again.
        await session.ReportAsync(new PlanOutcome(plan.Id, [new StepOutcome(1, StepStatus.Done, [])]), CancellationToken.None);
        Assert.Empty(prompter.Shown);
    }

    [Fact]
    public async Task Moving_mails_to_a_missing_folder_does_not_become_adding_the_sender_to_no_list()
    {
        // The mail store has no folder named "Narnia". Only the Inbox exists, so the destination
        // ref c1 cannot resolve.
        var q = Domain(new AgentContact(null, "bob@example.com", "Bob", true));
        AddMails(q, "bob@example.com", 2);
        var session = await OpenAsync(q);
        var move = new AgentRequest("move Bob's mails to Narnia", PreRead: new AssistantReading(1, AssistantReadingKinds.Command, "en", null,
            [new AssistantStep(1, "MoveToFolder", null, null, null, false, null, [new AssistantArg("sender", "r1"), new AssistantArg("destination", "c1")], 0.9, null, "move Bob's mails to Narnia")],
            [new AssistantRef("r1", AssistantRefKinds.Person, AssistantRefBy.Name, "Bob", "bob"),
             new AssistantRef("c1", AssistantRefKinds.Container, AssistantRefBy.Name, "Narnia", "narnia")],
            null, null, 0.9));

        var clarify = Assert.IsType<AgentTurn.Clarify>(await session.HandleAsync(move, CancellationToken.None)).Clarification;

        // The question concerns the "destination" field and asks for a container, so the
        // unresolved folder is not reread as a list for the sender.
        Assert.Equal(("destination", ClarificationKind.PickContainer), (clarify.Field, clarify.Kind));
    }
}
