/*
 * Declares read-only static string properties on the partial Translator class, grouped by the
 * section comments into remote content rules, the reader's privacy shield, the open link dialog, a
 * few log and CalDAV task strings, and the assistant's questions, messages, plans, memory and
 * settings. Every member is a partial property with no body, so C# takes its value from the
 * matching implementing declaration that the language requires for each partial property. Callers
 * read them through the type, for example Translator.OpenLinkDialog_Title, with no instance and no
 * required call order. Nothing here holds state, and no property refers to another.
 */
namespace Seldevex.Core.Domain;

public partial class Translator
{
    // === Remote content privacy ===

    public static partial string RemoteContentRules_PolicyLoadEverything { get; }

    public static partial string RemoteContentRules_PolicyImagesOnly { get; }

    public static partial string RemoteContentRules_PolicyBlock { get; }

    /// <summary>
    /// The Legend properties are separate getters from the Policy properties above. Nothing in this
    /// class pairs a policy string with its legend, so adding a policy means adding both properties
    /// by hand.
    /// </summary>
    public static partial string RemoteContentRules_LegendLoadEverything { get; }

    public static partial string RemoteContentRules_LegendImagesOnly { get; }

    public static partial string RemoteContentRules_LegendBlock { get; }

    // === Manage remote content rules page ===

    public static partial string RemoteContentRules_AddRule { get; }

    public static partial string RemoteContentRules_AddDialogTitle { get; }

    public static partial string RemoteContentRules_SpoofingInfo { get; }

    public static partial string RemoteContentRules_AllPolicies { get; }

    public static partial string RemoteContentRules_SearchPlaceholder { get; }

    public static partial string RemoteContentRules_ColumnSender { get; }

    public static partial string RemoteContentRules_ColumnType { get; }

    public static partial string RemoteContentRules_ColumnPolicy { get; }

    public static partial string RemoteContentRules_ColumnAdded { get; }

    /// <summary>
    /// KindAddress and KindDomain are plain strings, not values of an enum. No code here maps a
    /// rule kind to its text.
    /// </summary>
    public static partial string RemoteContentRules_KindAddress { get; }

    public static partial string RemoteContentRules_KindDomain { get; }

    public static partial string RemoteContentRules_DomainDescription { get; }

    public static partial string RemoteContentRules_SourceReader { get; }

    public static partial string RemoteContentRules_SourceManual { get; }

    public static partial string RemoteContentRules_ShowingCount { get; }

    public static partial string RemoteContentRules_ShowAll { get; }

    public static partial string RemoteContentRules_Footer { get; }

    public static partial string RemoteContentRules_AddFailedTitle { get; }

    public static partial string RemoteContentRules_InvalidPattern { get; }

    public static partial string RemoteContentRules_AlreadyExists { get; }

    public static partial string RemoteContentRules_EmptyTitle { get; }

    public static partial string RemoteContentRules_EmptyDescription { get; }

    public static partial string RemoteContentRules_NoMatches { get; }

    public static partial string RemoteContentRules_DeleteRule { get; }

    // === Remote content privacy shield in the reader ===

    public static partial string Reader_Privacy_ButtonPlain { get; }

    /// <summary>
    /// ButtonCount and ButtonCountOne are two unrelated getters. Nothing in this class chooses
    /// between them by a number, so any count-based choice is left to whoever reads them. The same
    /// split appears in several later pairs ending in One or Count.
    /// </summary>
    public static partial string Reader_Privacy_ButtonCount { get; }

    public static partial string Reader_Privacy_ButtonCountOne { get; }

    public static partial string Reader_Privacy_ButtonBlocked { get; }

    public static partial string Reader_Privacy_ButtonRule { get; }

    public static partial string Reader_Privacy_PolicyLoadedEverything { get; }

    public static partial string Reader_Privacy_PolicyTrackersBlocked { get; }

    /// <summary>
    /// Another count and single-item pair. Each is a plain string getter, so the class itself does
    /// no pluralization or formatting.
    /// </summary>
    public static partial string Reader_Privacy_PolicyTrackersBlockedCount { get; }

    public static partial string Reader_Privacy_PolicyOneTrackerBlocked { get; }

    public static partial string Reader_Privacy_PolicyRemoteContentBlocked { get; }

    public static partial string Reader_Privacy_ReasonMode { get; }

    public static partial string Reader_Privacy_ReasonModeNoneFound { get; }

    public static partial string Reader_Privacy_ReasonModeNoRule { get; }

    public static partial string Reader_Privacy_ReasonRule { get; }

    public static partial string Reader_Privacy_RuleAdded { get; }

    public static partial string Reader_Privacy_ReasonContact { get; }

    public static partial string Reader_Privacy_ReasonRecipient { get; }

    public static partial string Reader_Privacy_ReasonJunk { get; }

    public static partial string Reader_Privacy_ReasonSessionLoaded { get; }

    public static partial string Reader_Privacy_ReasonSessionBlocked { get; }

    public static partial string Reader_Privacy_DetailNothingBlocked { get; }

    /// <summary>
    /// DetailImagesLoaded and DetailOneImageLoaded follow the same two-property pattern, with no
    /// selection logic here.
    /// </summary>
    public static partial string Reader_Privacy_DetailImagesLoaded { get; }

    public static partial string Reader_Privacy_DetailOneImageLoaded { get; }

    public static partial string Reader_Privacy_DetailNoTrackersFound { get; }

    public static partial string Reader_Privacy_DetailTrackersExplanation { get; }

    public static partial string Reader_Privacy_DetailNotLoaded { get; }

    public static partial string Reader_Privacy_DetailImagesNotLoaded { get; }

    public static partial string Reader_Privacy_DetailJunkNotLoaded { get; }

    public static partial string Reader_Privacy_DetailJunkImagesNotLoaded { get; }

    public static partial string Reader_Privacy_DetailRuleOverridesMode { get; }

    public static partial string Reader_Privacy_DetailTrackersLoaded { get; }

    public static partial string Reader_Privacy_ListAnd { get; }

    /// <summary>
    /// The Resource properties are independent strings. Their order in this file has no effect at
    /// runtime, because member order carries no meaning for these getters.
    /// </summary>
    public static partial string Reader_Privacy_ResourceTinyImage { get; }

    public static partial string Reader_Privacy_ResourceHiddenImage { get; }

    public static partial string Reader_Privacy_ResourceKnownTracker { get; }

    public static partial string Reader_Privacy_ResourceTrackingPath { get; }

    public static partial string Reader_Privacy_ResourceRemoteContent { get; }

    public static partial string Reader_Privacy_ResourceCount { get; }

    public static partial string Reader_Privacy_LoadOnce { get; }

    public static partial string Reader_Privacy_LoadThemOnce { get; }

    public static partial string Reader_Privacy_UntilSeldevexCloses { get; }

    public static partial string Reader_Privacy_NotRemembered { get; }

    public static partial string Reader_Privacy_BlockForMessage { get; }

    public static partial string Reader_Privacy_AlwaysLoadFrom { get; }

    public static partial string Reader_Privacy_AlwaysLoadEverythingFrom { get; }

    public static partial string Reader_Privacy_ImagesOnlyFrom { get; }

    public static partial string Reader_Privacy_NoTrackers { get; }

    public static partial string Reader_Privacy_NeverLoadFromSender { get; }

    public static partial string Reader_Privacy_ChangeRuleToImagesOnly { get; }

    public static partial string Reader_Privacy_ChangeRuleToLoadEverything { get; }

    public static partial string Reader_Privacy_RemoveRule { get; }

    public static partial string Reader_Privacy_ManageRules { get; }

    public static partial string Reader_Privacy_WithheldTitle { get; }

    /// <summary>
    /// WithheldMessage and WithheldMessageOneSite are separate properties rather than one getter
    /// with a parameter. Partial properties cannot take arguments, so the one-site case needs its
    /// own member.
    /// </summary>
    public static partial string Reader_Privacy_WithheldMessage { get; }

    public static partial string Reader_Privacy_WithheldMessageOneSite { get; }

    public static partial string Reader_Privacy_WithheldNote { get; }

    public static partial string Reader_Privacy_JunkBarTitle { get; }

    public static partial string Reader_Privacy_JunkBarMessage { get; }

    public static partial string Reader_Privacy_RuleBarTitle { get; }

    public static partial string Reader_Privacy_RuleBarMessage { get; }

    public static partial string Reader_Privacy_RuleBarImagesMessage { get; }

    public static partial string Reader_Privacy_EditRule { get; }

    // === Open link dialog in the message reader ===

    public static partial string OpenLinkDialog_Title { get; }

    public static partial string OpenLinkDialog_LinkText { get; }

    public static partial string OpenLinkDialog_Destination { get; }

    /// <summary>
    /// RemovedParameters and RemovedOneParameter are again a plural and single pair with no logic
    /// here choosing between them.
    /// </summary>
    public static partial string OpenLinkDialog_RemovedParameters { get; }

    public static partial string OpenLinkDialog_RemovedOneParameter { get; }

    public static partial string OpenLinkDialog_OpensIn { get; }

    public static partial string OpenLinkDialog_OpenLink { get; }

    /// <summary>
    /// The section comments are ordinary comments, so this property and the CalDAV ones that follow
    /// are not grouped with the open link dialog in any way the compiler or callers can see. Only
    /// the name prefix groups them.
    /// </summary>
    public static partial string PrivacySecurity_AboutLogs_Title { get; }

    public static partial string PrivacySecurity_AboutLogs_Description { get; }

    public static partial string ImapSetup_CalDavTasksTitle { get; }

    public static partial string ImapSetup_CalDavCalendarAndTasksTitle { get; }

    /// <summary>
    /// Like the rest, these CalDAV task strings are get-only statics. Anything that must vary per
    /// call has to be done by the code that reads them.
    /// </summary>
    public static partial string CalDavTasks_ListManagementUnsupported { get; }

    public static partial string CalDavTasks_UntitledTask { get; }

    public static partial string CalDavTasks_SharedCollectionDeleteBlocked { get; }

    public static partial string CalDavTasks_ChangeRejected { get; }

    // ===== Assistant =====

    // --- AssistantQuestion ---

    public static partial string AssistantQuestion_PickPerson { get; }

    public static partial string AssistantQuestion_PickPeople { get; }

    public static partial string AssistantQuestion_PickSender { get; }

    public static partial string AssistantQuestion_PickAccount { get; }

    /// <summary>
    /// PickAccount_Unnamed is its own property, not an overload or optional form of PickAccount.
    /// The container and item questions below use the same suffix pattern, so each named and
    /// unnamed form needs two declarations.
    /// </summary>
    public static partial string AssistantQuestion_PickAccount_Unnamed { get; }

    public static partial string AssistantQuestion_PickContainer { get; }

    public static partial string AssistantQuestion_PickContainer_Unnamed { get; }

    public static partial string AssistantQuestion_ChooseKind { get; }

    public static partial string AssistantQuestion_ChooseItem { get; }

    public static partial string AssistantQuestion_ChooseItem_Unnamed { get; }

    public static partial string AssistantQuestion_ChooseAction { get; }

    public static partial string AssistantQuestion_ConfirmTime { get; }

    public static partial string AssistantQuestion_ConfirmForget { get; }

    public static partial string AssistantQuestion_UseAddress { get; }

    public static partial string AssistantQuestion_RememberCaption { get; }

    public static partial string AssistantQuestion_Done { get; }

    // --- AssistantMessage ---

    public static partial string AssistantMessage_Remembered { get; }

    public static partial string AssistantMessage_Forgotten { get; }

    public static partial string AssistantMessage_ProposalSaved { get; }

    public static partial string AssistantMessage_StandingRuleRefused { get; }

    public static partial string AssistantMessage_OutOfScope { get; }

    public static partial string AssistantMessage_NeedsPreviousRequest { get; }

    public static partial string AssistantMessage_NothingMatched { get; }

    public static partial string AssistantMessage_Undone { get; }

    /// <summary>
    /// The assistant message properties carry no parameters. Whatever text is combined with them is
    /// joined outside this class.
    /// </summary>
    public static partial string AssistantMessage_Answer { get; }

    public static partial string AssistantMessage_Unavailable { get; }

    // --- AssistantPlan ---

    public static partial string AssistantPlan_RunOnce { get; }

    public static partial string AssistantPlan_Misunderstood { get; }

    /// <summary>
    /// EstimatedCount and EstimatedCount_One split the plan estimate into two getters, matching the
    /// single and plural pattern used elsewhere in this file.
    /// </summary>
    public static partial string AssistantPlan_EstimatedCount { get; }

    public static partial string AssistantPlan_EstimatedCount_One { get; }

    public static partial string AssistantPlan_Permanent { get; }

    public static partial string AssistantPlan_ConfirmHighRisk { get; }

    public static partial string AssistantPlan_StepFailed { get; }

    public static partial string AssistantPlan_StepNothingMatched { get; }

    public static partial string AssistantPlan_StepSkipped { get; }

    public static partial string AssistantPlan_Done { get; }

    // --- Suggested rules ---

    public static partial string AssistantProposal_Remember { get; }

    public static partial string AssistantProposal_DefaultCalendar { get; }

    public static partial string AssistantProposal_DefaultTaskList { get; }

    public static partial string AssistantProposal_DefaultMailAccount { get; }

    // --- Memory settings page ---

    public static partial string AssistantMemory_Group_Senders { get; }

    public static partial string AssistantMemory_Group_Groups { get; }

    public static partial string AssistantMemory_Group_Preferences { get; }

    public static partial string AssistantMemory_Group_Picks { get; }

    public static partial string AssistantMemory_Group_FoldersAndCalendars { get; }

    /// <summary>
    /// The Source properties are three plain strings. No enum or lookup here ties a stored memory
    /// source to its text.
    /// </summary>
    public static partial string AssistantMemory_Source_Stated { get; }

    public static partial string AssistantMemory_Source_Pick { get; }

    public static partial string AssistantMemory_Source_Proposal { get; }

    public static partial string AssistantMemory_SaidAs { get; }

    public static partial string AssistantMemory_Relation { get; }

    public static partial string AssistantMemory_Alias { get; }

    public static partial string AssistantMemory_AccountNickname { get; }

    public static partial string AssistantMemory_Default { get; }

    public static partial string AssistantMemory_ContainerSynonym { get; }

    public static partial string AssistantMemory_SenderLabel { get; }

    public static partial string AssistantMemory_GroupMembers { get; }

    public static partial string AssistantMemory_Preference { get; }

    public static partial string AssistantMemory_Pick { get; }

    public static partial string AssistantMemory_FilterWord { get; }

    public static partial string AssistantMemory_Self { get; }

    public static partial string AssistantMemory_Export { get; }

    public static partial string AssistantMemory_Exported { get; }

    public static partial string AssistantMemory_Description { get; }

    // --- Assistant settings page ---

    public static partial string AssistantSettings_Privacy_Title { get; }

    public static partial string AssistantSettings_Privacy_Statement { get; }

    public static partial string AssistantSettings_Sync_Title { get; }

    public static partial string AssistantSettings_Sync_Description { get; }

    public static partial string AssistantSettings_Sync_LostPassword { get; }

    /// <summary>
    /// The Sync_Status properties are eight separate getters. No state type in this class maps onto
    /// them, so adding a status means adding one more partial property in both declarations.
    /// </summary>
    public static partial string AssistantSettings_Sync_Status_Off { get; }

    public static partial string AssistantSettings_Sync_Status_On { get; }

    public static partial string AssistantSettings_Sync_Status_Synced { get; }

    public static partial string AssistantSettings_Sync_Status_Pending { get; }

    public static partial string AssistantSettings_Sync_Status_Offline { get; }

    public static partial string AssistantSettings_Sync_Status_WrongPassword { get; }

    public static partial string AssistantSettings_Sync_Status_TooLarge { get; }

    public static partial string AssistantSettings_Sync_Status_Invalid { get; }

    public static partial string AssistantSettings_Sync_TurnOn { get; }

    public static partial string AssistantSettings_Sync_TurnOff { get; }

    public static partial string AssistantSettings_Sync_ChangePassword { get; }

    public static partial string AssistantSettings_Sync_DeleteServerCopy { get; }

    public static partial string AssistantSettings_Sync_ReplaceServerCopy { get; }

    public static partial string AssistantSettings_Sync_EnterPassword { get; }

    /// <summary>
    /// The dialog title, message and both button strings for turning sync off are four unrelated
    /// getters. Keeping them consistent is up to whoever edits them, since nothing links them.
    /// </summary>
    public static partial string AssistantSettings_Sync_TurnOff_DialogTitle { get; }

    public static partial string AssistantSettings_Sync_TurnOff_DialogMessage { get; }

    public static partial string AssistantSettings_Sync_TurnOff_DialogDelete { get; }

    public static partial string AssistantSettings_Sync_TurnOff_DialogKeep { get; }

    public static partial string AssistantSettings_Sync_DeleteServerCopy_DialogTitle { get; }

    public static partial string AssistantSettings_Sync_DeleteServerCopy_DialogMessage { get; }

    public static partial string AssistantSettings_Sync_Failed { get; }

    public static partial string AssistantSettings_Memory_Title { get; }

    public static partial string AssistantSettings_Memory_Description { get; }

    // --- AssistantResult ---

    public static partial string AssistantResult_RuleCreated { get; }

    /// <summary>
    /// Renaming any property here breaks every caller that uses the name, and the implementing
    /// declaration must be renamed with it, or the partial pair no longer matches and the build
    /// fails.
    /// </summary>
    public static partial string AssistantResult_SettingOn { get; }
}
