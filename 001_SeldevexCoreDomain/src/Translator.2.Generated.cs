using Seldevex.Core.Domain.Translations;

namespace Seldevex.Core.Domain;

public partial class Translator
{
    /// <summary>
    /// Each getter looks the text up again on every read and stores nothing here, so a caller that
    /// reads the property after the language changes gets the lookup for the key at that moment.
    /// The string literal is the resource key and always matches the property name, so renaming a
    /// property without changing its literal leaves it reading the old key.
    /// </summary>
    public static string ProtocolLog_ArchiveSavedTitle { get { return Resources.GetTranslatedString("ProtocolLog_ArchiveSavedTitle"); } }

    /// <summary>
    /// The key is passed verbatim, so it must match the resource entry exactly, including case and
    /// underscores. What comes back for an absent key is decided by GetTranslatedString, not here.
    /// </summary>
    public static string ProtocolLog_ArchiveSavedMessage { get { return Resources.GetTranslatedString("ProtocolLog_ArchiveSavedMessage"); } }

    /// <summary>
    /// The prefix before the underscore only groups related texts. The whole name, prefix included,
    /// forms the key, so moving a text to another group means changing both the property and its
    /// literal.
    /// </summary>
    public static string ImapValidationFailedDialog_Title { get { return Resources.GetTranslatedString("ImapValidationFailedDialog_Title"); } }

    public static string ImapValidationFailedDialog_ErrorSummary { get { return Resources.GetTranslatedString("ImapValidationFailedDialog_ErrorSummary"); } }

    public static string ImapValidationFailedDialog_ProtocolLog { get { return Resources.GetTranslatedString("ImapValidationFailedDialog_ProtocolLog"); } }

    public static string ImapValidationFailedDialog_Copy { get { return Resources.GetTranslatedString("ImapValidationFailedDialog_Copy"); } }

    /// <summary>
    /// This button text sits among dialog texts, but it is looked up the same way. Its key carries
    /// no dialog prefix, so it is shared by whoever reads it.
    /// </summary>
    public static string Buttons_Insert { get { return Resources.GetTranslatedString("Buttons_Insert"); } }

    public static string MailFilters_Title { get { return Resources.GetTranslatedString("MailFilters_Title"); } }

    public static string MailFilters_Description { get { return Resources.GetTranslatedString("MailFilters_Description"); } }

    public static string MailFilters_AccountCardDescription { get { return Resources.GetTranslatedString("MailFilters_AccountCardDescription"); } }

    public static string MailFilters_NewFilter { get { return Resources.GetTranslatedString("MailFilters_NewFilter"); } }

    public static string MailFilters_NewFilterDescription { get { return Resources.GetTranslatedString("MailFilters_NewFilterDescription"); } }

    public static string MailFilters_ProviderFeatureTitle { get { return Resources.GetTranslatedString("MailFilters_ProviderFeatureTitle"); } }

    /// <summary>
    /// The provider-specific texts are separate keys. Picking between this one and the generic
    /// provider texts is left to the caller, since these getters never choose.
    /// </summary>
    public static string MailFilters_GmailProviderUnavailableDescription { get { return Resources.GetTranslatedString("MailFilters_GmailProviderUnavailableDescription"); } }

    public static string MailFilters_ProviderFeatureConnectDescription { get { return Resources.GetTranslatedString("MailFilters_ProviderFeatureConnectDescription"); } }

    public static string MailFilters_ProviderFeatureConnect { get { return Resources.GetTranslatedString("MailFilters_ProviderFeatureConnect"); } }

    public static string MailFilters_Refresh { get { return Resources.GetTranslatedString("MailFilters_Refresh"); } }

    public static string MailFilters_EmptyTitle { get { return Resources.GetTranslatedString("MailFilters_EmptyTitle"); } }

    public static string MailFilters_EmptyDescription { get { return Resources.GetTranslatedString("MailFilters_EmptyDescription"); } }

    public static string MailFilters_ProviderRefreshFailedTitle { get { return Resources.GetTranslatedString("MailFilters_ProviderRefreshFailedTitle"); } }

    public static string MailFilters_ManagedByProvider { get { return Resources.GetTranslatedString("MailFilters_ManagedByProvider"); } }

    public static string MailFilters_ManagedBySeldevex { get { return Resources.GetTranslatedString("MailFilters_ManagedBySeldevex"); } }

    public static string MailFilters_ProviderScope { get { return Resources.GetTranslatedString("MailFilters_ProviderScope"); } }

    public static string MailFilters_MissingFolder { get { return Resources.GetTranslatedString("MailFilters_MissingFolder"); } }

    public static string MailFilters_NeedsAttention { get { return Resources.GetTranslatedString("MailFilters_NeedsAttention"); } }

    public static string MailFilters_ProviderError { get { return Resources.GetTranslatedString("MailFilters_ProviderError"); } }

    public static string MailFilters_Enabled { get { return Resources.GetTranslatedString("MailFilters_Enabled"); } }

    public static string MailFilters_Disabled { get { return Resources.GetTranslatedString("MailFilters_Disabled"); } }

    /// <summary>
    /// This text and MailFilters_ProviderSummary are distinct keys even though they read alike.
    /// Which one appears depends on the caller, so translations must be kept for both.
    /// </summary>
    public static string MailFilters_Summary { get { return Resources.GetTranslatedString("MailFilters_Summary"); } }

    public static string MailFilters_ProviderSummary { get { return Resources.GetTranslatedString("MailFilters_ProviderSummary"); } }

    public static string MailFilters_Edit { get { return Resources.GetTranslatedString("MailFilters_Edit"); } }

    public static string MailFilters_Duplicate { get { return Resources.GetTranslatedString("MailFilters_Duplicate"); } }

    public static string MailFilters_MoveUp { get { return Resources.GetTranslatedString("MailFilters_MoveUp"); } }

    public static string MailFilters_MoveDown { get { return Resources.GetTranslatedString("MailFilters_MoveDown"); } }

    public static string MailFilters_DeleteTitle { get { return Resources.GetTranslatedString("MailFilters_DeleteTitle"); } }

    /// <summary>
    /// Two delete confirmations exist side by side, one for provider filters and one for local
    /// filters. Removing either key breaks whichever caller reads it.
    /// </summary>
    public static string MailFilters_DeleteProviderConfirmation { get { return Resources.GetTranslatedString("MailFilters_DeleteProviderConfirmation"); } }

    public static string MailFilters_DeleteLocalConfirmation { get { return Resources.GetTranslatedString("MailFilters_DeleteLocalConfirmation"); } }

    public static string MailFilters_ProviderGroup { get { return Resources.GetTranslatedString("MailFilters_ProviderGroup"); } }

    public static string MailFilters_OrderFooter { get { return Resources.GetTranslatedString("MailFilters_OrderFooter"); } }

    public static string MailFilterEditor_CreateTitle { get { return Resources.GetTranslatedString("MailFilterEditor_CreateTitle"); } }

    public static string MailFilterEditor_DuplicateTitle { get { return Resources.GetTranslatedString("MailFilterEditor_DuplicateTitle"); } }

    /// <summary>
    /// This text and the other format-like texts below, such as the summary, range, count and
    /// progress ones, are returned unformatted. Any substitution of values happens in the caller.
    /// </summary>
    public static string MailFilterEditor_CopyName { get { return Resources.GetTranslatedString("MailFilterEditor_CopyName"); } }

    public static string MailFilterEditor_Name { get { return Resources.GetTranslatedString("MailFilterEditor_Name"); } }

    public static string MailFilterEditor_NamePlaceholder { get { return Resources.GetTranslatedString("MailFilterEditor_NamePlaceholder"); } }

    public static string MailFilterEditor_Management { get { return Resources.GetTranslatedString("MailFilterEditor_Management"); } }

    public static string MailFilterEditor_ProviderManaged { get { return Resources.GetTranslatedString("MailFilterEditor_ProviderManaged"); } }

    public static string MailFilterEditor_SeldevexManaged { get { return Resources.GetTranslatedString("MailFilterEditor_SeldevexManaged"); } }

    public static string MailFilterEditor_ProviderManagedDescription { get { return Resources.GetTranslatedString("MailFilterEditor_ProviderManagedDescription"); } }

    public static string MailFilterEditor_SeldevexManagedDescription { get { return Resources.GetTranslatedString("MailFilterEditor_SeldevexManagedDescription"); } }

    public static string MailFilterEditor_SourceFolder { get { return Resources.GetTranslatedString("MailFilterEditor_SourceFolder"); } }

    public static string MailFilterEditor_Match { get { return Resources.GetTranslatedString("MailFilterEditor_Match"); } }

    public static string MailFilterEditor_MatchAll { get { return Resources.GetTranslatedString("MailFilterEditor_MatchAll"); } }

    public static string MailFilterEditor_MatchAny { get { return Resources.GetTranslatedString("MailFilterEditor_MatchAny"); } }

    public static string MailFilterEditor_Conditions { get { return Resources.GetTranslatedString("MailFilterEditor_Conditions"); } }

    public static string MailFilterEditor_Actions { get { return Resources.GetTranslatedString("MailFilterEditor_Actions"); } }

    public static string MailFilterEditor_AddCondition { get { return Resources.GetTranslatedString("MailFilterEditor_AddCondition"); } }

    public static string MailFilterEditor_AddAction { get { return Resources.GetTranslatedString("MailFilterEditor_AddAction"); } }

    /// <summary>
    /// The exclusive-action texts are a title, a description and a hint, each with its own key. The
    /// three must stay in step across translations.
    /// </summary>
    public static string MailFilterEditor_ExclusiveActionTitle { get { return Resources.GetTranslatedString("MailFilterEditor_ExclusiveActionTitle"); } }

    public static string MailFilterEditor_ExclusiveActionDescription { get { return Resources.GetTranslatedString("MailFilterEditor_ExclusiveActionDescription"); } }

    public static string MailFilterEditor_Remove { get { return Resources.GetTranslatedString("MailFilterEditor_Remove"); } }

    public static string MailFilterEditor_TargetFolder { get { return Resources.GetTranslatedString("MailFilterEditor_TargetFolder"); } }

    public static string MailFilterEditor_StopProcessing { get { return Resources.GetTranslatedString("MailFilterEditor_StopProcessing"); } }

    public static string MailFilterEditor_Enabled { get { return Resources.GetTranslatedString("MailFilterEditor_Enabled"); } }

    public static string MailFilterEditor_Save { get { return Resources.GetTranslatedString("MailFilterEditor_Save"); } }

    public static string MailFilterEditor_NameRequired { get { return Resources.GetTranslatedString("MailFilterEditor_NameRequired"); } }

    public static string MailFilterEditor_SourceRequired { get { return Resources.GetTranslatedString("MailFilterEditor_SourceRequired"); } }

    public static string MailFilterEditor_TargetRequired { get { return Resources.GetTranslatedString("MailFilterEditor_TargetRequired"); } }

    public static string MailFilterEditor_ConditionInvalid { get { return Resources.GetTranslatedString("MailFilterEditor_ConditionInvalid"); } }

    public static string MailFilterEditor_ProviderUnsupportedTitle { get { return Resources.GetTranslatedString("MailFilterEditor_ProviderUnsupportedTitle"); } }

    public static string MailFilterEditor_OutlookUnsupported { get { return Resources.GetTranslatedString("MailFilterEditor_OutlookUnsupported"); } }

    public static string MailFilterEditor_GmailUnsupported { get { return Resources.GetTranslatedString("MailFilterEditor_GmailUnsupported"); } }

    public static string MailFilterEditor_ProviderUnavailable { get { return Resources.GetTranslatedString("MailFilterEditor_ProviderUnavailable"); } }

    /// <summary>
    /// The field, operator, action and importance names are plain texts keyed one to one. Adding a
    /// new option means adding a property with a matching resource entry, because nothing here
    /// derives names from a list.
    /// </summary>
    public static string MailFilterField_FromAddress { get { return Resources.GetTranslatedString("MailFilterField_FromAddress"); } }

    public static string MailFilterField_FromName { get { return Resources.GetTranslatedString("MailFilterField_FromName"); } }

    public static string MailFilterField_Subject { get { return Resources.GetTranslatedString("MailFilterField_Subject"); } }

    public static string MailFilterField_PreviewText { get { return Resources.GetTranslatedString("MailFilterField_PreviewText"); } }

    public static string MailFilterField_HasAttachments { get { return Resources.GetTranslatedString("MailFilterField_HasAttachments"); } }

    public static string MailFilterField_Importance { get { return Resources.GetTranslatedString("MailFilterField_Importance"); } }

    public static string MailFilterOperator_Equals { get { return Resources.GetTranslatedString("MailFilterOperator_Equals"); } }

    public static string MailFilterOperator_NotEquals { get { return Resources.GetTranslatedString("MailFilterOperator_NotEquals"); } }

    public static string MailFilterOperator_Contains { get { return Resources.GetTranslatedString("MailFilterOperator_Contains"); } }

    public static string MailFilterOperator_NotContains { get { return Resources.GetTranslatedString("MailFilterOperator_NotContains"); } }

    public static string MailFilterOperator_StartsWith { get { return Resources.GetTranslatedString("MailFilterOperator_StartsWith"); } }

    public static string MailFilterOperator_EndsWith { get { return Resources.GetTranslatedString("MailFilterOperator_EndsWith"); } }

    public static string MailFilterAction_Move { get { return Resources.GetTranslatedString("MailFilterAction_Move"); } }

    public static string MailFilterAction_Archive { get { return Resources.GetTranslatedString("MailFilterAction_Archive"); } }

    public static string MailFilterAction_SoftDelete { get { return Resources.GetTranslatedString("MailFilterAction_SoftDelete"); } }

    public static string MailFilterAction_HardDelete { get { return Resources.GetTranslatedString("MailFilterAction_HardDelete"); } }

    public static string MailFilterAction_MarkRead { get { return Resources.GetTranslatedString("MailFilterAction_MarkRead"); } }

    public static string MailFilterAction_MarkUnread { get { return Resources.GetTranslatedString("MailFilterAction_MarkUnread"); } }

    public static string MailFilterAction_SetFlag { get { return Resources.GetTranslatedString("MailFilterAction_SetFlag"); } }

    public static string MailFilterAction_ClearFlag { get { return Resources.GetTranslatedString("MailFilterAction_ClearFlag"); } }

    public static string MailFilterAction_MoveToJunk { get { return Resources.GetTranslatedString("MailFilterAction_MoveToJunk"); } }

    public static string MailFilterAction_MarkAsNotJunk { get { return Resources.GetTranslatedString("MailFilterAction_MarkAsNotJunk"); } }

    public static string MailFilterEditor_WhenBadge { get { return Resources.GetTranslatedString("MailFilterEditor_WhenBadge"); } }

    public static string MailFilterEditor_WhenTitle { get { return Resources.GetTranslatedString("MailFilterEditor_WhenTitle"); } }

    public static string MailFilterEditor_ThenBadge { get { return Resources.GetTranslatedString("MailFilterEditor_ThenBadge"); } }

    public static string MailFilterEditor_ThenTitle { get { return Resources.GetTranslatedString("MailFilterEditor_ThenTitle"); } }

    public static string MailFilterEditor_ConjunctionAnd { get { return Resources.GetTranslatedString("MailFilterEditor_ConjunctionAnd"); } }

    public static string MailFilterEditor_ConjunctionOr { get { return Resources.GetTranslatedString("MailFilterEditor_ConjunctionOr"); } }

    public static string MailFilterEditor_EnabledDescription { get { return Resources.GetTranslatedString("MailFilterEditor_EnabledDescription"); } }

    public static string MailFilterEditor_StopProcessingDescription { get { return Resources.GetTranslatedString("MailFilterEditor_StopProcessingDescription"); } }

    public static string MailFilterEditor_HardDeleteWarning { get { return Resources.GetTranslatedString("MailFilterEditor_HardDeleteWarning"); } }

    public static string MailFilterEditor_ExclusiveActionHint { get { return Resources.GetTranslatedString("MailFilterEditor_ExclusiveActionHint"); } }

    /// <summary>
    /// The summary texts are returned whole. Joining conditions and actions with these joiner texts
    /// is done outside these getters.
    /// </summary>
    public static string MailFilterEditor_SummaryFormat { get { return Resources.GetTranslatedString("MailFilterEditor_SummaryFormat"); } }

    public static string MailFilterEditor_SummaryCondition { get { return Resources.GetTranslatedString("MailFilterEditor_SummaryCondition"); } }

    public static string MailFilterEditor_SummaryActionWithFolder { get { return Resources.GetTranslatedString("MailFilterEditor_SummaryActionWithFolder"); } }

    public static string MailFilterEditor_SummaryJoinerAll { get { return Resources.GetTranslatedString("MailFilterEditor_SummaryJoinerAll"); } }

    public static string MailFilterEditor_SummaryJoinerAny { get { return Resources.GetTranslatedString("MailFilterEditor_SummaryJoinerAny"); } }

    public static string MailFilterEditor_SummaryActionJoiner { get { return Resources.GetTranslatedString("MailFilterEditor_SummaryActionJoiner"); } }

    public static string MailFilterImportance_Low { get { return Resources.GetTranslatedString("MailFilterImportance_Low"); } }

    public static string MailFilterImportance_Normal { get { return Resources.GetTranslatedString("MailFilterImportance_Normal"); } }

    public static string MailFilterImportance_High { get { return Resources.GetTranslatedString("MailFilterImportance_High"); } }

    /// <summary>
    /// The certificate trust texts follow the dialog's key prefix, not a certificate-specific one,
    /// so their keys must keep that prefix.
    /// </summary>
    public static string IMAPSetupDialog_CertificateProtocol { get { return Resources.GetTranslatedString("IMAPSetupDialog_CertificateProtocol"); } }

    public static string IMAPSetupDialog_CertificateEndpoint { get { return Resources.GetTranslatedString("IMAPSetupDialog_CertificateEndpoint"); } }

    public static string IMAPSetupDialog_CertificateSans { get { return Resources.GetTranslatedString("IMAPSetupDialog_CertificateSans"); } }

    public static string IMAPSetupDialog_CertificateFingerprint { get { return Resources.GetTranslatedString("IMAPSetupDialog_CertificateFingerprint"); } }

    public static string IMAPSetupDialog_CertificateFailureReason { get { return Resources.GetTranslatedString("IMAPSetupDialog_CertificateFailureReason"); } }

    public static string IMAPSetupDialog_CertificateCannotBeTrusted { get { return Resources.GetTranslatedString("IMAPSetupDialog_CertificateCannotBeTrusted"); } }

    public static string IMAPSetupDialog_CertificateTrustTitle { get { return Resources.GetTranslatedString("IMAPSetupDialog_CertificateTrustTitle"); } }

    public static string IMAPSetupDialog_CertificateDetails { get { return Resources.GetTranslatedString("IMAPSetupDialog_CertificateDetails"); } }

    /// <summary>
    /// This key belongs with the setup dialog texts even though it is about passwords rather than
    /// certificates. The lookup depends only on the literal, not on where the property sits.
    /// </summary>
    public static string IMAPSetupDialog_EncryptedPasswordPromotionBlocked { get { return Resources.GetTranslatedString("IMAPSetupDialog_EncryptedPasswordPromotionBlocked"); } }

    public static string SemanticIndex_Title { get { return Resources.GetTranslatedString("SemanticIndex_Title"); } }

    public static string SemanticIndex_EnableTitle { get { return Resources.GetTranslatedString("SemanticIndex_EnableTitle"); } }

    public static string SemanticIndex_Description { get { return Resources.GetTranslatedString("SemanticIndex_Description"); } }

    public static string SemanticIndex_PageTitle { get { return Resources.GetTranslatedString("SemanticIndex_PageTitle"); } }

    public static string SemanticIndex_PageDescription { get { return Resources.GetTranslatedString("SemanticIndex_PageDescription"); } }

    public static string SemanticIndex_EnabledTitle { get { return Resources.GetTranslatedString("SemanticIndex_EnabledTitle"); } }

    public static string SemanticIndex_EnabledDescription { get { return Resources.GetTranslatedString("SemanticIndex_EnabledDescription"); } }

    public static string SemanticIndex_DisabledTitle { get { return Resources.GetTranslatedString("SemanticIndex_DisabledTitle"); } }

    public static string SemanticIndex_DisabledDescription { get { return Resources.GetTranslatedString("SemanticIndex_DisabledDescription"); } }

    public static string SemanticIndex_DisabledCallout { get { return Resources.GetTranslatedString("SemanticIndex_DisabledCallout"); } }

    /// <summary>
    /// The on and off labels are separate keys, so a translation missing one of them affects only
    /// that state.
    /// </summary>
    public static string SemanticIndex_On { get { return Resources.GetTranslatedString("SemanticIndex_On"); } }

    public static string SemanticIndex_Off { get { return Resources.GetTranslatedString("SemanticIndex_Off"); } }

    public static string SemanticIndex_IndexOverview { get { return Resources.GetTranslatedString("SemanticIndex_IndexOverview"); } }

    public static string SemanticIndex_LastChecked { get { return Resources.GetTranslatedString("SemanticIndex_LastChecked"); } }

    public static string SemanticIndex_MessageCoverage { get { return Resources.GetTranslatedString("SemanticIndex_MessageCoverage"); } }

    public static string SemanticIndex_MessageCoverageDescription { get { return Resources.GetTranslatedString("SemanticIndex_MessageCoverageDescription"); } }

    public static string SemanticIndex_IndexedFrom { get { return Resources.GetTranslatedString("SemanticIndex_IndexedFrom"); } }

    public static string SemanticIndex_IndexedThrough { get { return Resources.GetTranslatedString("SemanticIndex_IndexedThrough"); } }

    public static string SemanticIndex_NoRange { get { return Resources.GetTranslatedString("SemanticIndex_NoRange"); } }

    public static string SemanticIndex_IndexedCount { get { return Resources.GetTranslatedString("SemanticIndex_IndexedCount"); } }

    public static string SemanticIndex_NoIndexedMessages { get { return Resources.GetTranslatedString("SemanticIndex_NoIndexedMessages"); } }

    /// <summary>
    /// The plain range and the range with size are separate keys. Choosing between them when a size
    /// is known is up to the caller.
    /// </summary>
    public static string SemanticIndex_CoverageRange { get { return Resources.GetTranslatedString("SemanticIndex_CoverageRange"); } }

    public static string SemanticIndex_CoverageRangeWithSize { get { return Resources.GetTranslatedString("SemanticIndex_CoverageRangeWithSize"); } }

    public static string SemanticIndex_StorageSize { get { return Resources.GetTranslatedString("SemanticIndex_StorageSize"); } }

    public static string SemanticIndex_IndexMissing { get { return Resources.GetTranslatedString("SemanticIndex_IndexMissing"); } }

    public static string SemanticIndex_IndexMissingButton { get { return Resources.GetTranslatedString("SemanticIndex_IndexMissingButton"); } }

    public static string SemanticIndex_IndexMissingDescription { get { return Resources.GetTranslatedString("SemanticIndex_IndexMissingDescription"); } }

    public static string SemanticIndex_Refresh { get { return Resources.GetTranslatedString("SemanticIndex_Refresh"); } }

    public static string SemanticIndex_MaintenanceTitle { get { return Resources.GetTranslatedString("SemanticIndex_MaintenanceTitle"); } }

    public static string SemanticIndex_AutomaticSyncTitle { get { return Resources.GetTranslatedString("SemanticIndex_AutomaticSyncTitle"); } }

    public static string SemanticIndex_AutomaticSyncDescription { get { return Resources.GetTranslatedString("SemanticIndex_AutomaticSyncDescription"); } }

    public static string SemanticIndex_DangerZoneTitle { get { return Resources.GetTranslatedString("SemanticIndex_DangerZoneTitle"); } }

    public static string SemanticIndex_Delete { get { return Resources.GetTranslatedString("SemanticIndex_Delete"); } }

    public static string SemanticIndex_DataTitle { get { return Resources.GetTranslatedString("SemanticIndex_DataTitle"); } }

    public static string SemanticIndex_DataDescription { get { return Resources.GetTranslatedString("SemanticIndex_DataDescription"); } }

    public static string SemanticIndex_WipeData { get { return Resources.GetTranslatedString("SemanticIndex_WipeData"); } }

    public static string SemanticIndex_WipeDataConfirmation { get { return Resources.GetTranslatedString("SemanticIndex_WipeDataConfirmation"); } }

    public static string SemanticIndex_WipeDataConfirmButton { get { return Resources.GetTranslatedString("SemanticIndex_WipeDataConfirmButton"); } }

    public static string SemanticIndex_EnableConsentTitle { get { return Resources.GetTranslatedString("SemanticIndex_EnableConsentTitle"); } }

    public static string SemanticIndex_EnableConsentMessage { get { return Resources.GetTranslatedString("SemanticIndex_EnableConsentMessage"); } }

    public static string SemanticIndex_EnableConsentButton { get { return Resources.GetTranslatedString("SemanticIndex_EnableConsentButton"); } }

    /// <summary>
    /// The texts in the Intelligence group and in the SemanticIndex group are mixed in this file,
    /// but each reads only its own literal. Ordering here has no effect on the lookups.
    /// </summary>
    public static string Intelligence_WithdrawConsentTitle { get { return Resources.GetTranslatedString("Intelligence_WithdrawConsentTitle"); } }

    public static string Intelligence_WithdrawConsentDescription { get { return Resources.GetTranslatedString("Intelligence_WithdrawConsentDescription"); } }

    public static string Intelligence_WithdrawConsentButton { get { return Resources.GetTranslatedString("Intelligence_WithdrawConsentButton"); } }

    public static string Intelligence_WithdrawConsentConfirmation { get { return Resources.GetTranslatedString("Intelligence_WithdrawConsentConfirmation"); } }

    public static string Intelligence_WithdrawalInProgress { get { return Resources.GetTranslatedString("Intelligence_WithdrawalInProgress"); } }

    public static string Intelligence_WithdrawalComplete { get { return Resources.GetTranslatedString("Intelligence_WithdrawalComplete"); } }

    public static string Intelligence_ConsentRequired { get { return Resources.GetTranslatedString("Intelligence_ConsentRequired"); } }

    public static string Intelligence_ConsentRevoking { get { return Resources.GetTranslatedString("Intelligence_ConsentRevoking"); } }

    public static string Intelligence_PrivacyPolicyRequiredMessage { get { return Resources.GetTranslatedString("Intelligence_PrivacyPolicyRequiredMessage"); } }

    public static string Intelligence_ReviewPrivacyPolicyButton { get { return Resources.GetTranslatedString("Intelligence_ReviewPrivacyPolicyButton"); } }

    public static string Intelligence_PrivacyPolicyTitle { get { return Resources.GetTranslatedString("Intelligence_PrivacyPolicyTitle"); } }

    public static string Intelligence_PrivacyPolicyProcessingNotice { get { return Resources.GetTranslatedString("Intelligence_PrivacyPolicyProcessingNotice"); } }

    public static string Intelligence_PrivacyPolicyAcknowledgement { get { return Resources.GetTranslatedString("Intelligence_PrivacyPolicyAcknowledgement"); } }

    public static string Intelligence_AcceptPrivacyPolicyButton { get { return Resources.GetTranslatedString("Intelligence_AcceptPrivacyPolicyButton"); } }

    public static string Intelligence_ConsentAcceptanceFailed { get { return Resources.GetTranslatedString("Intelligence_ConsentAcceptanceFailed"); } }

    public static string Intelligence_ConsentAccepted { get { return Resources.GetTranslatedString("Intelligence_ConsentAccepted"); } }

    /// <summary>
    /// The missing-count text and the one-message and no-messages texts are separate keys. Choosing
    /// by count, including zero and one, happens in the caller.
    /// </summary>
    public static string SemanticIndex_MissingCount { get { return Resources.GetTranslatedString("SemanticIndex_MissingCount"); } }

    public static string SemanticIndex_OneMessageWaiting { get { return Resources.GetTranslatedString("SemanticIndex_OneMessageWaiting"); } }

    public static string SemanticIndex_NoMessagesWaiting { get { return Resources.GetTranslatedString("SemanticIndex_NoMessagesWaiting"); } }

    public static string SemanticIndex_Empty { get { return Resources.GetTranslatedString("SemanticIndex_Empty"); } }

    public static string SemanticIndex_MailboxUnavailable { get { return Resources.GetTranslatedString("SemanticIndex_MailboxUnavailable"); } }

    public static string SemanticIndex_MailboxLimitExceeded { get { return Resources.GetTranslatedString("SemanticIndex_MailboxLimitExceeded"); } }

    public static string SemanticIndex_StorageLimitExceeded { get { return Resources.GetTranslatedString("SemanticIndex_StorageLimitExceeded"); } }

    public static string SemanticIndex_NotReady { get { return Resources.GetTranslatedString("SemanticIndex_NotReady"); } }

    public static string SemanticIndex_DeviceReadyTitle { get { return Resources.GetTranslatedString("SemanticIndex_DeviceReadyTitle"); } }

    public static string SemanticIndex_DeviceReadyDescription { get { return Resources.GetTranslatedString("SemanticIndex_DeviceReadyDescription"); } }

    public static string SemanticIndex_DeviceUnavailableTitle { get { return Resources.GetTranslatedString("SemanticIndex_DeviceUnavailableTitle"); } }

    public static string SemanticIndex_DeviceUnavailableDescription { get { return Resources.GetTranslatedString("SemanticIndex_DeviceUnavailableDescription"); } }

    public static string SemanticIndex_DeviceEmptyTitle { get { return Resources.GetTranslatedString("SemanticIndex_DeviceEmptyTitle"); } }

    public static string SemanticIndex_DeviceEmptyDescription { get { return Resources.GetTranslatedString("SemanticIndex_DeviceEmptyDescription"); } }

    public static string SemanticIndex_OperationLoading { get { return Resources.GetTranslatedString("SemanticIndex_OperationLoading"); } }

    public static string SemanticIndex_OperationEnabling { get { return Resources.GetTranslatedString("SemanticIndex_OperationEnabling"); } }

    public static string SemanticIndex_OperationDisabling { get { return Resources.GetTranslatedString("SemanticIndex_OperationDisabling"); } }

    public static string SemanticIndex_OperationRefresh { get { return Resources.GetTranslatedString("SemanticIndex_OperationRefresh"); } }

    public static string SemanticIndex_OperationIndexing { get { return Resources.GetTranslatedString("SemanticIndex_OperationIndexing"); } }

    public static string SemanticIndex_OperationCancelling { get { return Resources.GetTranslatedString("SemanticIndex_OperationCancelling"); } }

    /// <summary>
    /// Like the other progress texts, this is returned unformatted.
    /// </summary>
    public static string SemanticIndex_IndexingProgress { get { return Resources.GetTranslatedString("SemanticIndex_IndexingProgress"); } }

    public static string Intelligence_ActiveJobsHeader { get { return Resources.GetTranslatedString("Intelligence_ActiveJobsHeader"); } }

    public static string Intelligence_JobMessageCount { get { return Resources.GetTranslatedString("Intelligence_JobMessageCount"); } }

    public static string Intelligence_JobCancel { get { return Resources.GetTranslatedString("Intelligence_JobCancel"); } }

    /// <summary>
    /// Singular, plural and unknown are three keys with no count logic here. The caller must pick
    /// the right one, including the case where the count is not known.
    /// </summary>
    public static string SemanticIndex_MessagesBeingIndexed_Singular { get { return Resources.GetTranslatedString("SemanticIndex_MessagesBeingIndexed_Singular"); } }

    public static string SemanticIndex_MessagesBeingIndexed_Plural { get { return Resources.GetTranslatedString("SemanticIndex_MessagesBeingIndexed_Plural"); } }

    public static string SemanticIndex_MessagesBeingIndexed_Unknown { get { return Resources.GetTranslatedString("SemanticIndex_MessagesBeingIndexed_Unknown"); } }

    public static string SemanticIndex_OperationDeleting { get { return Resources.GetTranslatedString("SemanticIndex_OperationDeleting"); } }

    /// <summary>
    /// The quota message is a single fixed key, and no limit value is read or checked in this
    /// getter.
    /// </summary>
    public static string Intelligence_QuotaExceeded { get { return Resources.GetTranslatedString("Intelligence_QuotaExceeded"); } }
}
