using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
	private async Task<Evidence> StandsAsync(ActionCandidate c, CancellationToken ct)
	{
		AssistantStep step = c.Step;
		AgentAction action = c.Action;
		AssistantRef thing = Thing(step);
		switch (ActionCatalog.Target(action))
		{
		case "tasks":
		{
			// The target list is only required when an UpdateTask actually names one.
			Evidence containers = ContainerOk(step, "list", ItemKind.TaskList).And(ContainerOk(step, "toList", ItemKind.TaskList, action == AgentAction.UpdateTask && step.Arg("toList") != null));
			Evidence exists = await ItemExistsAsync(step, thing, ItemKind.Task, ct).ConfigureAwait(continueOnCapturedContext: false);
			return containers.And(exists);
		}
		case "contacts":
		{
			// Adding a contact to a list or removing one from it needs the list to exist.
			Evidence containers = ContainerOk(step, "list", ItemKind.ContactList, action == AgentAction.AddContactToList || action == AgentAction.RemoveContactFromList).And(ContainerOk(step, "category", ItemKind.Category));
			Evidence exists = await ContactExistsAsync(step, thing, ct).ConfigureAwait(continueOnCapturedContext: false);
			return containers.And(exists);
		}
		case "events":
		{
			Evidence evidence = ContainerOk(step, "calendar", ItemKind.Calendar).And(await ItemExistsAsync(step, thing, ItemKind.Event, ct).ConfigureAwait(continueOnCapturedContext: false));
			if (!evidence.Stands)
			{
				return evidence;
			}
			// Only checked once the calendar and event both stand, so a missing item is reported
			// ahead of a role problem.
			if (!(await OwnershipAllowsAsync(step, action, thing, ct).ConfigureAwait(continueOnCapturedContext: false)))
			{
				return new Evidence(Existence.WrongRole, evidence.Found);
			}
			return evidence;
		}
		case "mails":
			if (thing != null)
			{
				string kind = thing.Kind;
				// Mail actions cannot target a container or an account directly.
				if (kind == "container" || kind == "account")
				{
					return Evidence.Impossible;
				}
			}
			// An unknown reference whose possible kinds exclude item, person and org cannot be a
			// mail.
			if (thing != null && thing.Kind == "unknown" && thing.Kinds is { Count: >0 } kinds && !kinds.Contains("item") && !kinds.Contains("person") && !kinds.Contains("org"))
			{
				return Evidence.Impossible;
			}
			return ContainerOk(step, "destination", ItemKind.Folder, action == AgentAction.MoveToFolder).And(ContainerOk(step, "category", ItemKind.Category)).And(ContainerOk(step, "folder", ItemKind.Folder));
		case "folder":
			// With an active selection and no folder named, the selection itself is the target.
			if (_t.Request.Selection?.Kind == AssistantSelectionKind.Folder && !Refs(step, "folder").Any())
			{
				return Evidence.Plausible;
			}
			return ContainerOk(step, "folder", ItemKind.Folder, required: true);
		case "list":
			return ContainerOk(step, "list", ItemKind.TaskList, required: true);
		default:
			return Evidence.Plausible;
		}
	}

	/// <summary>
	/// Resolves an account reference to one account, or null for "all". Throws Unavailable when
	/// there are no accounts or the user's answer maps to none; may ask the user and then remembers
	/// the choice.
	/// </summary>
	private async Task<DomainIndex.AccountEntry> PickAccountAsync(AssistantStep step, AssistantRef r, string field)
	{
		IReadOnlyList<DomainIndex.AccountEntry> accounts = _index.Accounts;
		if (accounts.Count == 0)
		{
			throw new TurnMessageException(AgentMessageKind.Unavailable, SaidAs(r));
		}
		string norm = TextMatch.Fold(r.Norm);
		string text = TextMatch.Fold(r.Text);
		string key = TextMatch.Key(r.Norm ?? r.Text);
		List<Candidate> candidates = new List<Candidate>();
		bool direct = r.By == "all" || r.By == "current" || r.By == "address" || r.By == "domain";
		// A single learned nickname wins before any other matching, but only for indirect
		// references; address, domain, current and all are taken literally.
		if (!direct && key.Length > 0)
		{
			List<DomainIndex.AccountEntry> nicknamed = _brain.Find(BrainEntryKind.AccountNickname, null)
				.Where((BrainEntry e) => NicknameMatches(e, r))
				.Select((BrainEntry e) => _index.Account(e.Subject.AccountId))
				.OfType<DomainIndex.AccountEntry>()
				.DistinctBy((DomainIndex.AccountEntry a) => a.Id)
				.ToList();
			// Several accounts sharing the nickname fall through to the scored matching below
			// instead of guessing.
			if (nicknamed.Count == 1)
			{
				return nicknamed[0];
			}
		}
		switch (r.By)
		{
		case "all":
			return null;
		case "current":
			if (_t.Request.CurrentAccountId is Guid currentId)
			{
				DomainIndex.AccountEntry current = _index.Account(currentId);
				if (current != null)
				{
					return current;
				}
			}
			break;
		case "ordinal":
		{
			int? ordinal = r.Props?.Ordinal;
			// The ordinal is 1-based over accounts sorted by their Order, so "2" picks ordered[1];
			// an unparsable value becomes 0 and matches nothing.
			int i = ordinal ?? (int.TryParse(norm, out var result) ? result : 0);
			List<DomainIndex.AccountEntry> ordered = accounts.OrderBy((DomainIndex.AccountEntry a) => a.Account.Order).ToList();
			if (i >= 1 && i <= ordered.Count)
			{
				return ordered[i - 1];
			}
			break;
		}
		case "address":
		case "domain":
			foreach (DomainIndex.AccountEntry entry in accounts)
			{
				if (entry.AllAddresses.Any((string x) => TextMatch.Same(x, r.Norm) || TextMatch.Same(x, r.Text)))
				{
					// Scores step down from a full address match (1.0) to a shared domain (0.9) to
					// a substring of at least four folded characters (0.85).
					candidates.Add(AccountCandidate(entry, 1.0, exact: true));
				}
				else if (entry.AllAddresses.Any((string x) => TextMatch.Domain(x) == norm || TextMatch.Domain(x) == text))
				{
					candidates.Add(AccountCandidate(entry, 0.9, exact: false));
				}
				else if (norm.Length >= 4 && entry.AllAddresses.Any((string x) => TextMatch.Fold(x).Contains(norm)))
				{
					candidates.Add(AccountCandidate(entry, 0.85, exact: false));
				}
			}
			break;
		case "provider":
		{
			foreach (DomainIndex.AccountEntry entry in accounts)
			{
				string providerName = TextMatch.Fold(entry.Account.ProviderType.ToString());
				string[] domainWords = TextMatch.Words(TextMatch.Domain(entry.Address));
				if (TextMatch.Words(r.Norm ?? r.Text).Any((string w) => w == providerName || domainWords.Contains(w) || (w.Length >= 4 && providerName.StartsWith(w))))
				{
					candidates.Add(AccountCandidate(entry, 1.0, exact: true));
				}
			}
			// More than one provider match is ambiguous: a remembered pick for the same words
			// settles it, otherwise the user is asked.
			if (candidates.Count > 1)
			{
				BrainEntry brainEntry = _brain.FindPick(key, ItemKind.Account);
				if (brainEntry != null && ItemRef.Parse(brainEntry.Value) is { } itemRef)
				{
					DomainIndex.AccountEntry remembered = _index.Account(itemRef.AccountId);
					if (remembered != null)
					{
						return remembered;
					}
				}
				// Every option is offered at an equal score of 0.5 so none is presented as
				// preferred.
				DomainIndex.AccountEntry chosen = Consume(step.N, field, ClarificationKind.PickAccount, SaidAs(r), candidates.Select((Candidate c) => c with
				{
					Score = 0.5
				}).ToList()).Refs.Select((ItemRef x) => _index.Account(x.AccountId)).FirstOrDefault((DomainIndex.AccountEntry x) => x != null);
				if (chosen != null)
				{
					// This pick is recorded as a proposal rather than learned directly, unlike the
					// answer to the general question at the end.
					_t.Proposals.Add(new BrainProposal(Guid.NewGuid(), BrainEntryKind.Pick, BrainSubject.Words(key, ItemKind.Account), ItemRef.Account(chosen.Id).Key, SaidAs(r)));
					return chosen;
				}
			}
			break;
		}
		default:
		{
			foreach (BrainEntry nickname in _brain.Find(BrainEntryKind.AccountNickname, null))
			{
				if (NicknameMatches(nickname, r))
				{
					DomainIndex.AccountEntry nicknamedAccount = _index.Account(nickname.Subject.AccountId);
					if (nicknamedAccount != null)
					{
						candidates.Add(AccountCandidate(nicknamedAccount, 1.0, exact: true));
					}
				}
			}
			BrainEntry pickEntry = _brain.FindPick(key, ItemKind.Account);
			if (pickEntry != null && ItemRef.Parse(pickEntry.Value) is { } pickRef)
			{
				DomainIndex.AccountEntry picked = _index.Account(pickRef.AccountId);
				// A remembered pick only counts when no nickname already matched exactly, so a
				// nickname outranks an earlier pick.
				if (picked != null && !candidates.Any((Candidate c) => c.Exact))
				{
					candidates.Add(AccountCandidate(picked, 0.95, exact: true));
				}
			}
			foreach (DomainIndex.AccountEntry a in accounts)
			{
				string name = TextMatch.Fold(a.Name);
				if (name.Length == 0)
				{
					continue;
				}
				if (name == norm || name == text)
				{
					candidates.Add(AccountCandidate(a, 0.9, exact: false));
				}
				else if (TextMatch.NameScore(TextMatch.Words(r.Norm ?? r.Text), TextMatch.Words(a.Name)) > 0.0)
				{
					candidates.Add(AccountCandidate(a, 0.7, exact: false));
				}
				else if (a.AllAddresses.Any((string x) => TextMatch.Same(x, r.Norm) || TextMatch.Same(x, r.Text) || (norm.Length >= 4 && TextMatch.Fold(x).Contains(norm))))
				{
					candidates.Add(AccountCandidate(a, 0.85, exact: false));
				}
				else if (TextMatch.Words(r.Norm ?? r.Text).Any((string w) => w == TextMatch.Fold(a.Account.ProviderType.ToString()) || TextMatch.Words(TextMatch.Domain(a.Address)).Contains(w)))
				{
					candidates.Add(AccountCandidate(a, 0.6, exact: false));
				}
			}
			break;
		}
		}
		(Decision decision, Candidate best, List<Candidate> ranked) = Ranking.Decide(candidates, 0.9, 0.3);
		if (decision == Decision.Resolved)
		{
			return _index.Account(best.Ref.AccountId);
		}
		// With no ranked candidates at all, every account is offered at score 0.
		List<Candidate> options = ((ranked.Count <= 0) ? accounts.Select((DomainIndex.AccountEntry a) => AccountCandidate(a, 0.0, exact: false)).ToList() : ranked);
		DomainIndex.AccountEntry answer = Consume(step.N, field, ClarificationKind.PickAccount, SaidAs(r), options, false, false, false, ranked.FirstOrDefault()).Refs.Select((ItemRef x) => _index.Account(x.AccountId)).FirstOrDefault((DomainIndex.AccountEntry x) => x != null);
		if (answer == null)
		{
			throw new TurnMessageException(AgentMessageKind.Unavailable, SaidAs(r));
		}
		// Nickname or purpose words that count as a concept are learned as a nickname for the
		// chosen account; otherwise the folded key is remembered as a pick. An empty key learns
		// nothing.
		if ((r.By == "nickname" || r.By == "purpose") && TextMatch.IsConcept(r.Norm))
		{
			Learn(BrainEntryKind.AccountNickname, BrainSubject.Account(answer.Id, answer.Name), TextMatch.Fold(r.Norm), BrainSource.Pick, r.Text);
		}
		else if (key.Length > 0)
		{
			Learn(BrainEntryKind.Pick, BrainSubject.Words(key, ItemKind.Account), ItemRef.Account(answer.Id).Key, BrainSource.Pick, r.Text);
		}
		return answer;
	}
}
