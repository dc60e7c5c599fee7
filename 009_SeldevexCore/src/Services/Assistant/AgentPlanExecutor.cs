using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.AppLock;
using Seldevex.Core.Domain.Models.Contacts;
using Seldevex.Services.Interfaces;

namespace Seldevex.Core.Services.Assistant
{
	/// <summary>
	/// Runs a <see cref="ResolvedPlan"/> step by step, reusing the app's existing services
	/// for each operation. A step that depends on an earlier step is skipped when that
	/// step did not succeed.
	/// </summary>
	public sealed partial class AgentPlanExecutor : IAgentPlanExecutor
	{
		public AgentPlanExecutor(IMailService mailService,
								 IFolderService folderService,
								 ISeldevexRequestDelegator requestDelegator,
								 ICalendarService calendarService,
								 ITaskService taskService,
								 IContactService contactService,
								 IMailCategoryService mailCategoryService,
								 IMimeFileService mimeFileService,
								 IPreferencesService preferencesService,
								 IAccountService accountService,
								 ISynchronizationManager synchronizationManager,
								 CommunityToolkit.Mvvm.Messaging.IMessenger messenger,
								 IServiceProvider services,
								 IMailProviderRegistry providers)
		{
			this.providers = providers;
			this.synchronizationManager = synchronizationManager;
			this.messenger = messenger;
			this.mailService = mailService;
			this.folderService = folderService;
			this.requestDelegator = requestDelegator;
			this.calendarService = calendarService;
			this.taskService = taskService;
			this.contactService = contactService;
			this.mailCategoryService = mailCategoryService;
			this.mimeFileService = mimeFileService;
			this.preferencesService = preferencesService;
			this.accountService = accountService;
			this.services = services;
		}

		/// <summary>The conversation panel this agent reports into, set by the assistant service when it drives the agent.</summary>
		public IAgentPlanHost? Host { get; set; }

		public async Task<PlanOutcome> ExecuteAsync(ResolvedPlan plan,
													IProgress<StepOutcome>? progress,
													CancellationToken ct)
		{
			ArgumentNullException.ThrowIfNull(plan);

			var run = new PlanRun(plan);
			var steps = plan.Steps.OrderBy(s => s.N).ToList();

			bool cancelled = false;

			foreach (var step in steps)
			{
				StepOutcome outcome;

				// After the first cancellation, every remaining step is reported as Skipped rather
				// than Cancelled. Only one step in a run therefore ever carries the Cancelled
				// status.
				if (cancelled)
				{
					outcome = new StepOutcome(step.N, StepStatus.Skipped,
											  Array.Empty<ItemRef>(), null);
				}
				else if (ct.IsCancellationRequested)
				{
					cancelled = true;
					outcome = new StepOutcome(step.N, StepStatus.Cancelled,
											  Array.Empty<ItemRef>(), null);
				}
				else if ((services.GetService<IAppLockService>())?.IsLocked == true)
				{
					outcome = Failed(step, Translator.AppLock_ActionDenied);
				}
				else
				{
					var blocking = DependencyBlocks(step, run);
					if (blocking is not null)
					{
						outcome = blocking;
					}
					else
					{
						try
						{
							outcome = await RunStepAsync(step, run, ct).ConfigureAwait(false);
						}
						catch (OperationCanceledException) when (ct.IsCancellationRequested)
						{
							cancelled = true;
							outcome = new StepOutcome(step.N, StepStatus.Cancelled,
													  Array.Empty<ItemRef>(), null);
						}
						catch (AppLockedException)
						{
							outcome = Failed(step, Translator.AppLock_ActionDenied);
						}
						catch (Exception ex)
						{
							Log.Error(ex, "An assistant step failed: {Action}.", step.Action);
							// Any other exception fails only this step. The loop continues, and
							// steps depending on this one are skipped by DependencyBlocks.
							outcome = Failed(step, ex.Message);
						}
					}
				}

				// The outcome is recorded before it is reported, so later steps' dependency checks
				// see it. A duplicate step number overwrites the earlier outcome.
				run.Outcomes[step.N] = outcome;
				progress?.Report(outcome);
			}

			// Outcomes are returned in step-number order, matching the sorted list, not in the
			// order the plan listed them. Every step has an outcome stored by this point, so the
			// lookup cannot miss.
			return new PlanOutcome(plan.Id, steps.Select(s => run.Outcomes[s.N]).ToList());
		}

		/// <summary>
		/// A step that needs a result from an earlier step cannot run once that step did not
		/// produce one. Nothing runs for such a step.
		/// </summary>
		private static StepOutcome? DependencyBlocks(ResolvedStep step, PlanRun run)
		{
			// A FromStep target takes precedence over DependsOn. When neither is set, the step has
			// no source and never blocks.
			int? source = (step.Target as StepTarget.FromStep)?.N ?? step.DependsOn;
			if (source is not int n)
				return null;

			// A source step with no recorded outcome does not block. That covers a step number not
			// in the plan, or one that sorts later. Only a recorded status other than Done (failed, skipped
			// or cancelled) skips this step.
			if (!run.Outcomes.TryGetValue(n, out var outcome) || outcome.Status == StepStatus.Done)
				return null;

			// When the FromStep part is anything other than "items", the result pointed at is
			// people, so the people message is used whatever the action is. Otherwise the message
			// is chosen by the kind of item this step acts on.
			string what = (step.Target as StepTarget.FromStep) is { Part: not "items" }
				? Translator.VoiceIssue_NoResultPeople	// people have no items to chain from
				: ItemKindOf(step.Action) switch
				{
					ItemKind.Mail => Translator.VoiceIssue_ChainedSkipped,
					ItemKind.Event => Translator.VoiceIssue_NoEvents,
					ItemKind.Task => Translator.VoiceIssue_ChainedTasksSkipped,
					ItemKind.Contact => Translator.VoiceIssue_ChainedContactsSkipped,
					_ => Translator.VoiceIssue_ChainedSkipped
				};

			return new StepOutcome(step.N, StepStatus.Skipped,
								   Array.Empty<ItemRef>(),
								   string.Format(CultureInfo.CurrentCulture, what, Gloss(step)));
		}

		private Task<StepOutcome> RunStepAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
		{
			return step.Action switch
			{
				AgentAction.SearchMail => ResolveAndOpenMailAsync(step, run, ct),
				AgentAction.MarkRead => RunMailOperationAsync(step, run, MailOperation.MarkAsRead, Translator.VoiceResult_MarkedRead, ct),
				AgentAction.MarkUnread => RunMailOperationAsync(step, run, MailOperation.MarkAsUnread, Translator.VoiceResult_MarkedUnread, ct),
				AgentAction.Flag => RunMailOperationAsync(step, run, MailOperation.SetFlag, Translator.VoiceResult_Flagged, ct),
				AgentAction.Unflag => RunMailOperationAsync(step, run, MailOperation.ClearFlag, Translator.VoiceResult_Unflagged, ct),
				AgentAction.Archive => RunMailOperationAsync(step, run, MailOperation.Archive, Translator.VoiceResult_Archived, ct),
				AgentAction.Unarchive => RunMailOperationAsync(step, run, MailOperation.UnArchive, Translator.VoiceResult_Unarchived, ct),
				AgentAction.Delete => RunMailOperationAsync(step, run, MailOperation.SoftDelete, Translator.VoiceResult_Deleted, ct),
				AgentAction.MoveToFolder => MoveToFolderAsync(step, run, ct),
				AgentAction.MarkJunk => RunMailOperationAsync(step, run, MailOperation.MoveToJunk, Translator.VoiceResult_MarkedJunk, ct),
				AgentAction.MarkNotJunk => RunMailOperationAsync(step, run, MailOperation.MarkAsNotJunk, Translator.VoiceResult_MarkedNotJunk, ct),
				AgentAction.MoveToFocused => MoveToInboxTabAsync(step, run, focused: true, ct),
				AgentAction.MoveToOther => MoveToInboxTabAsync(step, run, focused: false, ct),
				AgentAction.Pin => PinMailsAsync(step, run, pin: true, ct),
				AgentAction.Unpin => PinMailsAsync(step, run, pin: false, ct),
				AgentAction.Categorize => CategorizeMailsAsync(step, run, assign: true, ct),
				AgentAction.Uncategorize => CategorizeMailsAsync(step, run, assign: false, ct),
				AgentAction.Summarize => SummarizeAsync(step, run, ct),
				AgentAction.Translate => TranslateAsync(step, run, ct),
				AgentAction.AnalyzeMail => AnalyzeMailsAsync(step, run, ct),
				AgentAction.CopyCode => CopyCodeAsync(step, run, ct),
				AgentAction.Unsubscribe => UnsubscribeAsync(step, run, ct),
				// step.Target names a draft: send it, going through the normal pre-send confirmation.
				AgentAction.SendDrafts => SendDraftsAsync(step, run, ct),
				AgentAction.CreateDraft => CreateDraftAsync(step, run, ct),
				AgentAction.CreateReplyDraft => CreateReplyDraftAsync(step, run, ct),
				AgentAction.CreateEvent => CreateEventAsync(step, run, ct),
				AgentAction.FindEvents
					or AgentAction.UpdateEvent
					or AgentAction.DeleteEvent
					or AgentAction.RespondToEvent
					or AgentAction.SetEventShowAs
					or AgentAction.SetEventReminder
					or AgentAction.JoinMeeting => RunEventStepAsync(step, run, ct),
				AgentAction.CreateTask => CreateTaskAsync(step, run, ct),
				AgentAction.FindTasks
					or AgentAction.CompleteTask
					or AgentAction.ReopenTask
					or AgentAction.DeleteTask
					or AgentAction.UpdateTask
					or AgentAction.AddTaskStep => RunTaskStepAsync(step, run, ct),
				AgentAction.CreateTaskList
					or AgentAction.RenameTaskList
					or AgentAction.DeleteTaskList => RunTaskListStepAsync(step, run, ct),
				AgentAction.CreateContact => CreateContactAsync(step, run, ct),
				AgentAction.FindContacts
					or AgentAction.CategorizeContact
					or AgentAction.DeleteContact
					or AgentAction.AddContactToList
					or AgentAction.RemoveContactFromList
					or AgentAction.FavoriteContact
					or AgentAction.UnfavoriteContact => RunContactStepAsync(step, run, ct),
				AgentAction.RenameFolder
					or AgentAction.DeleteFolder
					or AgentAction.MarkFolderRead
					or AgentAction.PinFolder
					or AgentAction.UnpinFolder
					or AgentAction.CreateFolder
					or AgentAction.EmptyFolder
					or AgentAction.SyncFolder => RunFolderStepAsync(step, run, ct),
				AgentAction.Undo => UndoAsync(step, run, ct),
				AgentAction.SyncMail => SyncMailAsync(step, run, ct),
				AgentAction.CreateMailRule => CreateMailRuleAsync(step, ct),
				AgentAction.ChangeSetting => ChangeSettingAsync(step),
				AgentAction.OpenView => OpenViewAsync(step),
				_ => Task.FromResult(Failed(step, Translator.VoiceIssue_NotUnderstood))
			};
		}

		/// <summary>
		/// The kind of item a step operates on, or null when the step creates something or has no
		/// items to point at. What an outcome is *about* decides which "nothing here" message a
		/// step depending on it reports.
		/// </summary>
		private static ItemKind? ItemKindOf(AgentAction action)
		{
			return action switch
			{
				AgentAction.FindEvents or AgentAction.UpdateEvent or AgentAction.DeleteEvent or AgentAction.RespondToEvent
					or AgentAction.SetEventShowAs or AgentAction.SetEventReminder or AgentAction.JoinMeeting => ItemKind.Event,
				AgentAction.FindTasks or AgentAction.CompleteTask or AgentAction.ReopenTask or AgentAction.DeleteTask
					or AgentAction.UpdateTask or AgentAction.AddTaskStep => ItemKind.Task,
				AgentAction.FindContacts or AgentAction.CategorizeContact or AgentAction.DeleteContact or AgentAction.AddContactToList
					or AgentAction.RemoveContactFromList or AgentAction.FavoriteContact or AgentAction.UnfavoriteContact => ItemKind.Contact,
				AgentAction.RenameFolder or AgentAction.DeleteFolder or AgentAction.MarkFolderRead or AgentAction.PinFolder
					or AgentAction.UnpinFolder or AgentAction.EmptyFolder or AgentAction.SyncFolder => ItemKind.Folder,
				AgentAction.RenameTaskList or AgentAction.DeleteTaskList => ItemKind.TaskList,
				// Creating steps make a new item rather than acting on an existing one; sync has no items to point at.
				AgentAction.CreateDraft or AgentAction.CreateEvent or AgentAction.CreateTask or AgentAction.CreateTaskList
				or AgentAction.CreateContact or AgentAction.CreateFolder or AgentAction.SyncMail => null,
				_ => ItemKind.Mail
			};
		}

		/// <summary>
		/// Creates one contact from the step's name, address and phone in the preferred writable address book.
		/// </summary>
		private async Task<StepOutcome> CreateContactAsync(ResolvedStep step, PlanRun run, CancellationToken ct)
		{
			// The step needs at least one of name, email or phone. Blank or whitespace-only values
			// count as missing.
			if (step.Args is not StepArgs.ContactChangeArgs change
				|| (string.IsNullOrWhiteSpace(change.Name) && string.IsNullOrWhiteSpace(change.Email) && string.IsNullOrWhiteSpace(change.Phone)))
			{
				return Failed(step, string.Format(CultureInfo.CurrentCulture, Translator.VoiceIssue_Missing, Translator.VoiceIssue_Missing_Contact));
			}

			// A null list of destinations is treated as empty, which leads to the no-address-book
			// failure below.
			var destinations = await contactService.GetCreateDestinationsAsync().ConfigureAwait(false)
							   ?? new List<ContactCreateDestination>();

			var destination = PickDestination(destinations);
			if (destination is null)
				return Failed(step, Translator.VoiceResult_NoAddressBook);

			var contactId = Guid.NewGuid();
			string? email = change.Email?.Trim();
			string? phone = change.Phone?.Trim();

			// With no name, the display name falls back to the email, then the phone. A
			// whitespace-only email trims to "", and that empty string is still chosen ahead of
			// the phone.
			string displayName = string.IsNullOrWhiteSpace(change.Name)
				? email ?? phone ?? string.Empty
				: change.Name.Trim();

			var contact = new AccountContact
			{
				Id = contactId,
				MailAccountId = destination.MailAccountId,
				AddressBookId = destination.AddressBookId,
				SourceKind = destination.SourceKind,
				DisplayName = displayName
			};

			// The trimmed address is stored together with its normalized form and marked as the
			// only, primary address. An empty list is stored when there is no email, never null.
			contact.EmailAddresses = !string.IsNullOrWhiteSpace(email)
				? new List<ContactEmailAddress>
				{
					new ContactEmailAddress
					{
						Id = Guid.NewGuid(),
						ContactId = contactId,
						Address = email,
						NormalizedAddress = ContactEmailAddress.Normalize(email),
						IsPrimary = true
					}
				}
				: new List<ContactEmailAddress>();

			contact.PhoneNumbers = !string.IsNullOrWhiteSpace(phone)
				? new List<ContactPhoneNumber>
				{
					new ContactPhoneNumber
					{
						Id = Guid.NewGuid(),
						ContactId = contactId,
						Number = phone,
						Kind = ContactPhoneKind.Mobile,
						IsPrimary = true
					}
				}
				: new List<ContactPhoneNumber>();

			// The contact is recorded in run.Contacts only after the create request returns. If
			// the request throws, later steps chained to this one see a failed outcome and are
			// skipped.
			await requestDelegator.ExecuteAsync(new ContactOperationPreparationRequest(ContactSynchronizerOperation.CreateContact, contact, null, null)).ConfigureAwait(false);

			run.Contacts[step.N] = new List<AccountContact> { contact };

			return Done(step, [Ref(contact)],
						string.Format(CultureInfo.CurrentCulture, Translator.VoiceResult_ContactCreated, Plain(displayName)));
		}

		/// <summary>
		/// Chooses the contact-folder destination: the last-used or a specific address book when preferred,
		/// otherwise the first writable one, non-local and default books first.
		/// </summary>
		private Seldevex.Core.Domain.Models.Contacts.ContactCreateDestination? PickDestination(
			IEnumerable<Seldevex.Core.Domain.Models.Contacts.ContactCreateDestination> destinations)
		{
			var writable = destinations.Where(destination => !destination.IsReadOnly).ToList();

			// The AlwaysAsk behavior and any other unlisted behavior give no preference, so the
			// ordering fallback decides.
			Guid? preferred = preferencesService.ContactCreationBehavior switch
			{
				NewItemDestinationBehavior.LastUsed => preferencesService.LastUsedContactAddressBookId,
				NewItemDestinationBehavior.SpecificFolder => preferencesService.SpecificContactAddressBookId,
				_ => null
			};

			// The preferred book is used only when it is writable. Otherwise non-local books come
			// first, then default ones. For example, with a read-only preferred book, a writable
			// local book and a writable non-default remote book, the remote book is picked.
			return writable.FirstOrDefault(destination => destination.AddressBookId == preferred)
				   ?? writable.OrderByDescending(destination => destination.SourceKind is not ContactSourceKind.LocalAddressBook)
							  .ThenByDescending(destination => destination.IsDefault)
							  .FirstOrDefault();
		}
	}
}
