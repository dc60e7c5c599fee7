using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Core.Domain.Enums;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
    {
        // A mail filter from the step's rule reference. Each action is kept when its type is known; a move resolves its
        // folder the way every folder reference is resolved. Each condition reads one field: <c>from</c> (the first sender
        // is <c>sender</c>, the next ones <c>sender2</c>, <c>sender3</c>…), <c>subject</c>, <c>body</c>,
        // <c>hasAttachments</c> or <c>importance</c>; other fields are skipped. A rule without actions or conditions is
        // refused as not understood, carrying the model's own sentence.
        private async Task<StepArgs> RuleAsync(AssistantStep step, AccountScope scope, AgentAction action, CancellationToken ct)
        {
            var ruleRef = Refs(step, "rule").FirstOrDefault(r => r.Kind == "rule" && r.Rule != null)
                ?? throw new TurnMessageException(AgentMessageKind.NotUnderstood, step.Gloss);
            var rule = ruleRef.Rule!;

            var accountId = scope.One;
            var actions = new List<MailRuleAction>();
            foreach (var ruleAction in rule.Actions ?? [])
            {
                if (ActionTypeOf(ruleAction.Type) is not { } type)
                    continue;

                Guid? folderId = null;
                if (type == MailFilterActionType.MoveToFolder)
                {
                    // A move with no folder, or with a folder that reads to no reference, is
                    // dropped rather than refused, and the other actions are kept.
                    if (ruleAction.Folder == null || Ref(ruleAction.Folder) == null)
                        continue;
                    // the destination resolved the way every folder reference is; with an account known it is searched
                    // there, otherwise the turn's scope picks the match
                    var destinationStep = step with { Args = [..step.Args, new AssistantArg("destination", ruleAction.Folder)] };
                    // Only the first resolved container is used, so a name matching several
                    // folders lands on whichever the resolver ranks first.
                    var container = (await ResolveContainersAsync(destinationStep, action, "destination", accountId is { } knownAccountId ? TurnResolver.AccountScope.Of(knownAccountId) : scope, true, ct).ConfigureAwait(false)).FirstOrDefault()
                        // a name naming nothing in the account is refused, never swapped for another folder
                        ?? throw new TurnMessageException(AgentMessageKind.NothingMatched, SaidAs(Ref(ruleAction.Folder)));
                    folderId = container.Id;
                    // The first move whose folder resolves fixes the account when none was known.
                    // Later moves are then searched in that account, so every destination of one
                    // rule stays in one account.
                    accountId ??= container.AccountId;
                }

                actions.Add(new MailRuleAction(type, folderId));
            }

            // Unknown action types are skipped silently, so a rule whose actions are all unknown
            // or folderless ends up here.
            if (actions.Count == 0)
                throw new TurnMessageException(AgentMessageKind.NotUnderstood, step.Gloss);

            var conditions = new List<MailRuleCondition>();
            var senderAccounts = new List<Guid>();
            var senderIndex = 0;
            foreach (var condition in rule.Conditions ?? [])
            {
                var op = OperatorOf(condition.Op);
                var field = condition.Field;
                switch (field)
                {
                    case "from":
                        // The counter is read before it is raised: the first sender gets "sender",
                        // and by the second it already reads 2, so the names run "sender2",
                        // "sender3" and so on.
                        var senderField = senderIndex++ == 0 ? "sender" : $"sender{senderIndex}";
                        if (condition.Ref is { } senderRef && Ref(senderRef) is { } senderCondition)
                        {
                            var (addressWords, domainWords, senderWords) = await ResolveRuleSenderAsync(step, senderCondition, senderField, ct).ConfigureAwait(false);
                            foreach (var addressWord in addressWords)
                                conditions.Add(new MailRuleCondition(MailFilterConditionField.Sender, op, addressWord));

                            foreach (var domainWord in domainWords)
                                conditions.Add(new MailRuleCondition(MailFilterConditionField.Sender, SuffixOperator(op), $"@{domainWord}"));

                            // The name condition is used only when the sender gave no address and
                            // no domain, so a resolved address always wins over loose words.
                            if (addressWords.Count == 0 && domainWords.Count == 0 && senderWords is { } senderResolvedWords)
                                conditions.Add(new MailRuleCondition(MailFilterConditionField.FromName, ContainsOperator(op), senderResolvedWords));
                            // a sender's people make people conditions; the account is theirs to fold into the rule below
                            foreach (var senderAddress in addressWords)
                                if (await ContactAccountAsync(senderAddress, ct).ConfigureAwait(false) is { } senderAccountId)
                                    senderAccounts.Add(senderAccountId);
                            break;
                        }

                        if (condition.Value is not { } value)
                            break;

                        if (TextMatch.LooksLikeAddress(value))
                            conditions.Add(new MailRuleCondition(MailFilterConditionField.Sender, op, value.Trim()));
                        else if (TextMatch.LooksLikeDomain(value))
                            conditions.Add(new MailRuleCondition(MailFilterConditionField.Sender, SuffixOperator(op), $"@{TextMatch.Fold(value)}"));
                        else
                            // a name or a word: it reads the sender's name
                            conditions.Add(new MailRuleCondition(MailFilterConditionField.FromName, ContainsOperator(op), value.Trim()));
                        break;

                    case "subject":
                        if (condition.Value is { } subject)
                            conditions.Add(new MailRuleCondition(MailFilterConditionField.Subject, op, subject.Trim()));
                        break;

                    case "body":
                        if (condition.Value is { } bodyText)
                            conditions.Add(new MailRuleCondition(MailFilterConditionField.Body, op, bodyText.Trim()));
                        break;

                    case "hasAttachments":
                        // "true" unless the model wrote the negation: `false` flags the mail as attachment-less (wire "false")
                        var wantsAttached = !string.Equals(condition.Value, "false", StringComparison.OrdinalIgnoreCase);
                        if (op is MailFilterConditionOperator.NotEquals or MailFilterConditionOperator.NotContains)
                            wantsAttached = !wantsAttached;
                        conditions.Add(new MailRuleCondition(MailFilterConditionField.HasAttachments, MailFilterConditionOperator.Equals, wantsAttached ? "true" : "false"));
                        break;

                    case "importance":
                        // An importance value that does not parse drops the condition without an
                        // error. If it was the only condition, the rule is refused below.
                        if (Enum.TryParse<MailImportance>(condition.Value, ignoreCase: true, out var importance))
                            conditions.Add(new MailRuleCondition(MailFilterConditionField.Importance,
                                op is MailFilterConditionOperator.NotEquals or MailFilterConditionOperator.NotContains
                                    ? MailFilterConditionOperator.NotEquals
                                    : MailFilterConditionOperator.Equals,
                                importance.ToString()));
                        break;
                }
            }

            // Conditions are counted after unreadable ones have been skipped, so a rule whose
            // conditions are all unknown fields is refused as not understood.
            if (conditions.Count == 0)
                throw new TurnMessageException(AgentMessageKind.NotUnderstood, step.Gloss);

            var match = rule.Match == "any" ? MailFilterMatchMode.Any : MailFilterMatchMode.All;
            var peopleConditions = conditions.Where(IsSenderCondition).ToList();
            var restConditions = conditions.Where(c => !IsSenderCondition(c)).ToList();

            // several senders beside other conditions: one rule per sender, each carrying the other conditions
            var branches = new List<IReadOnlyList<MailRuleCondition>>();
            // With "all", several sender conditions on one rule could never hold at once, since a
            // mail has one sender. Each sender gets its own rule carrying the other conditions,
            // e.g. two senders plus a subject condition give two rules of two conditions each.
            if (match == MailFilterMatchMode.All && peopleConditions.Count > 1 && restConditions.Count > 0)
                branches = peopleConditions.Select(c => (IReadOnlyList<MailRuleCondition>)(restConditions.Append(c).ToList())).ToList();
            else if (match == MailFilterMatchMode.All && peopleConditions.Count > 1)
                match = MailFilterMatchMode.Any;   // senders alone: plain address OR
            // with no account yet, the senders' one shared contact account, else the account the rule's words point to
            if (accountId == null)
                accountId = senderAccounts.Distinct().ToList() is { Count: 1 } exact ? exact[0] : null;
            // The model's gloss comes first, and the rule reference's wording is used only when
            // the gloss is null.
            accountId ??= RuleAccount(step, step.Gloss ?? SaidAs(ruleRef));

            // the name rides the name reference's own content ("called X") — no invented words channel
            var name = ContentText(Refs(step, "name").FirstOrDefault());

            if (branches.Count == 0)
                return new StepArgs.MailRuleArgs(accountId.Value, name, match, conditions, actions);

            var expanded = branches.Select(b => new StepArgs.MailRuleArgs(accountId.Value, name, match, b, actions)).ToList();
            // Only the first branch is returned to the caller; the other branches are parked under
            // the step's number, so one step can yield several rules, one per sender.
            _extraArgs[step.N] = expanded.Skip(1).Cast<StepArgs>().ToList();
            return expanded[0];
        }

        /// <summary>
        /// A rule's sender, read into addresses, domains or free words: an organisation resolves to its filter, a written
        /// address or domain is taken as it stands, and anything else is resolved as people for a filter rule.
        /// </summary>
        private async Task<(List<string> Addresses, List<string> Domains, string? Words)> ResolveRuleSenderAsync(AssistantStep step, AssistantRef sender, string field, CancellationToken ct)
        {
            // org = the whole organisation, resolved once to its addresses, domains and words
            if (sender.Kind == "org")
            {
                var org = await ResolveOrgFilterAsync(step, sender, field, ct).ConfigureAwait(false);
                return (org.Addresses, org.Domains, org.Words);
            }

            // A written address or domain is taken as it stands, without a people lookup. A null
            // Norm falls through to the people lookup, which is why the null-forgiving reads below
            // are reached only after the checks pass.
            if (TextMatch.LooksLikeAddress(sender.Norm))
                return ([sender.Norm!.Trim()], [], null);

            if (TextMatch.LooksLikeDomain(sender.Norm))
                return ([], [TextMatch.Fold(sender.Norm!)], null);

            var people = await ResolvePeopleAsync(step, field, PersonUse.RuleSender, ct, refs: [sender with { Role = "sender" }]).ConfigureAwait(false);
            return ([..people.People.Select(p => p.Address)], [], people.Words);
        }
    }
