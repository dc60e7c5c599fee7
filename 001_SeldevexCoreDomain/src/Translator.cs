using Seldevex.Core.Domain.Translations;
using Seldevex.Core.SourceGeneration.Translator;

namespace Seldevex.Core.Domain
{
	[TranslatorGen]
	public partial class Translator
	{
		/// <summary>
		/// Holds the dictionary once it exists. It stays null until Resources is first read, so no
		/// translation data is loaded while no text is asked for.
		/// </summary>
		private static SeldevexTranslationDictionary _dictionary;

		/// <summary>
		/// Looks up a key given at run time. Every named property below goes through this same
		/// lookup, so a key passed here and the key of a property return the same text.
		/// </summary>
		public static string GetTranslatedString(string key) => Resources.GetTranslatedString(key);

		/// <summary>
		/// Creates the dictionary on the first read and reuses it on every later read. The ??=
		/// check and the assignment are two separate steps, not one atomic operation.
		/// </summary>
		public static SeldevexTranslationDictionary Resources => _dictionary ??= new SeldevexTranslationDictionary();

		/// <summary>
		/// Each property below looks up its key on every read and never keeps the result. Callers
		/// therefore get whatever the dictionary holds at that moment. The key string must match
		/// the property name exactly, because this class never checks that the two agree.
		/// </summary>
		public static string Accessibility_ItemAction => Resources.GetTranslatedString("Accessibility_ItemAction");

		public static string Accessibility_AliasActions => Resources.GetTranslatedString("Accessibility_AliasActions");

		public static string Accessibility_PreviousCalendarPeriod => Resources.GetTranslatedString("Accessibility_PreviousCalendarPeriod");

		public static string Accessibility_NextCalendarPeriod => Resources.GetTranslatedString("Accessibility_NextCalendarPeriod");

		public static string Accessibility_CalendarDatePicker => Resources.GetTranslatedString("Accessibility_CalendarDatePicker");

		public static string Accessibility_DayHeaderPreset => Resources.GetTranslatedString("Accessibility_DayHeaderPreset");

		public static string Accessibility_ResizeNavigationPane => Resources.GetTranslatedString("Accessibility_ResizeNavigationPane");

		public static string Accessibility_ResizeMessageList => Resources.GetTranslatedString("Accessibility_ResizeMessageList");

		public static string Accessibility_MailList => Resources.GetTranslatedString("Accessibility_MailList");

		public static string Accessibility_ContactList => Resources.GetTranslatedString("Accessibility_ContactList");

		public static string Accessibility_AccountNotifications => Resources.GetTranslatedString("Accessibility_AccountNotifications");

		public static string Accessibility_ShortcutEnabled => Resources.GetTranslatedString("Accessibility_ShortcutEnabled");

		public static string Accessibility_EventResponse => Resources.GetTranslatedString("Accessibility_EventResponse");

		/// <summary>
		/// The SeldevexAccount_Profile group is the text for editing the profile name and photo. The
		/// Saving, Saved and SaveFailed keys are separate texts, and nothing here picks between
		/// them.
		/// </summary>
		public static string SeldevexAccount_Profile_EditName => Resources.GetTranslatedString("SeldevexAccount_Profile_EditName");

		public static string SeldevexAccount_Profile_Saving => Resources.GetTranslatedString("SeldevexAccount_Profile_Saving");

		public static string SeldevexAccount_Profile_NameOptional => Resources.GetTranslatedString("SeldevexAccount_Profile_NameOptional");

		public static string SeldevexAccount_Profile_Title => Resources.GetTranslatedString("SeldevexAccount_Profile_Title");

		public static string SeldevexAccount_Profile_SaveName => Resources.GetTranslatedString("SeldevexAccount_Profile_SaveName");

		public static string SeldevexAccount_Profile_ChoosePhoto => Resources.GetTranslatedString("SeldevexAccount_Profile_ChoosePhoto");

		public static string SeldevexAccount_Profile_UploadPhoto => Resources.GetTranslatedString("SeldevexAccount_Profile_UploadPhoto");

		public static string SeldevexAccount_Profile_RemovePhoto => Resources.GetTranslatedString("SeldevexAccount_Profile_RemovePhoto");

		/// <summary>
		/// PhotoLimit is only a label. This class enforces no size or type limit on photos.
		/// </summary>
		public static string SeldevexAccount_Profile_PhotoLimit => Resources.GetTranslatedString("SeldevexAccount_Profile_PhotoLimit");

		public static string SeldevexAccount_Profile_InvalidPhoto => Resources.GetTranslatedString("SeldevexAccount_Profile_InvalidPhoto");

		public static string SeldevexAccount_Profile_Saved => Resources.GetTranslatedString("SeldevexAccount_Profile_Saved");

		public static string SeldevexAccount_Profile_SaveFailed => Resources.GetTranslatedString("SeldevexAccount_Profile_SaveFailed");

		public static string SeldevexAccount_Profile_NameHelp => Resources.GetTranslatedString("SeldevexAccount_Profile_NameHelp");

		public static string SeldevexAccount_Profile_Preview => Resources.GetTranslatedString("SeldevexAccount_Profile_Preview");

		/// <summary>
		/// The Overlap group and the OverlappingEvents group further down are separate key sets for
		/// the calendar's overlap settings. Renaming one group does not change the other.
		/// </summary>
		public static string CalendarSettings_Overlap_Header => Resources.GetTranslatedString("CalendarSettings_Overlap_Header");

		public static string CalendarSettings_Overlap_Description => Resources.GetTranslatedString("CalendarSettings_Overlap_Description");

		public static string CalendarSettings_Overlap_Cascade => Resources.GetTranslatedString("CalendarSettings_Overlap_Cascade");

		public static string CalendarSettings_Overlap_Limited => Resources.GetTranslatedString("CalendarSettings_Overlap_Limited");

		public static string CalendarSettings_Overlap_ProtectTitles => Resources.GetTranslatedString("CalendarSettings_Overlap_ProtectTitles");

		public static string CalendarSettings_Overlap_StackedDescription => Resources.GetTranslatedString("CalendarSettings_Overlap_StackedDescription");

		public static string CalendarSettings_Overlap_CascadeDescription => Resources.GetTranslatedString("CalendarSettings_Overlap_CascadeDescription");

		public static string CalendarSettings_Overlap_LimitedDescription => Resources.GetTranslatedString("CalendarSettings_Overlap_LimitedDescription");

		public static string CalendarSettings_Overlap_ProtectTitlesDescription => Resources.GetTranslatedString("CalendarSettings_Overlap_ProtectTitlesDescription");

		public static string CalendarSettings_Overlap_Preview => Resources.GetTranslatedString("CalendarSettings_Overlap_Preview");

		public static string CalendarSettings_Overlap_PreviewDescription => Resources.GetTranslatedString("CalendarSettings_Overlap_PreviewDescription");

		/// <summary>
		/// The Sample keys supply event titles for the overlap preview. They are display text only
		/// and belong to no real event.
		/// </summary>
		public static string CalendarSettings_Overlap_SampleWork => Resources.GetTranslatedString("CalendarSettings_Overlap_SampleWork");

		public static string CalendarSettings_Overlap_SampleMeeting => Resources.GetTranslatedString("CalendarSettings_Overlap_SampleMeeting");

		public static string CalendarSettings_Overlap_SampleCall => Resources.GetTranslatedString("CalendarSettings_Overlap_SampleCall");

		public static string CalendarSettings_Overlap_SampleReview => Resources.GetTranslatedString("CalendarSettings_Overlap_SampleReview");

		public static string CalendarSettings_OverlappingEvents_Header => Resources.GetTranslatedString("CalendarSettings_OverlappingEvents_Header");

		public static string CalendarSettings_OverlappingEvents_Description => Resources.GetTranslatedString("CalendarSettings_OverlappingEvents_Description");

		public static string CalendarSettings_OverlappingEvents_Stacked => Resources.GetTranslatedString("CalendarSettings_OverlappingEvents_Stacked");

		public static string CalendarSettings_OverlappingEvents_Overlapped => Resources.GetTranslatedString("CalendarSettings_OverlappingEvents_Overlapped");

		/// <summary>
		/// The AccountAlias group covers the alias list, its columns, statuses, actions and summary
		/// lines.
		/// </summary>
		public static string AccountAlias_Column_Alias => Resources.GetTranslatedString("AccountAlias_Column_Alias");

		public static string AccountAlias_Column_IsPrimaryAlias => Resources.GetTranslatedString("AccountAlias_Column_IsPrimaryAlias");

		public static string AccountAlias_Column_Status => Resources.GetTranslatedString("AccountAlias_Column_Status");

		public static string AccountAlias_Disclaimer_FirstLine => Resources.GetTranslatedString("AccountAlias_Disclaimer_FirstLine");

		public static string AccountAlias_Disclaimer_SecondLine => Resources.GetTranslatedString("AccountAlias_Disclaimer_SecondLine");

		public static string AccountAlias_Source_Manual => Resources.GetTranslatedString("AccountAlias_Source_Manual");

		public static string AccountAlias_Source_ProviderDiscovered => Resources.GetTranslatedString("AccountAlias_Source_ProviderDiscovered");

		/// <summary>
		/// Confirmed, Unknown and Denied each have a short status text. Unknown and Denied also
		/// have Detail texts further down, and each of these is its own key.
		/// </summary>
		public static string AccountAlias_Status_Confirmed => Resources.GetTranslatedString("AccountAlias_Status_Confirmed");

		public static string AccountAlias_Status_Unknown => Resources.GetTranslatedString("AccountAlias_Status_Unknown");

		public static string AccountAlias_Status_Denied => Resources.GetTranslatedString("AccountAlias_Status_Denied");

		public static string AccountAlias_CopyAddressAction => Resources.GetTranslatedString("AccountAlias_CopyAddressAction");

		public static string AccountAlias_DeleteAction => Resources.GetTranslatedString("AccountAlias_DeleteAction");

		public static string AccountAlias_Empty_Description => Resources.GetTranslatedString("AccountAlias_Empty_Description");

		public static string AccountAlias_Empty_Title => Resources.GetTranslatedString("AccountAlias_Empty_Title");

		public static string AccountAlias_Encryption_Description => Resources.GetTranslatedString("AccountAlias_Encryption_Description");

		public static string AccountAlias_Encryption_Title => Resources.GetTranslatedString("AccountAlias_Encryption_Title");

		public static string AccountAlias_Info_Message => Resources.GetTranslatedString("AccountAlias_Info_Message");

		public static string AccountAlias_Info_Title => Resources.GetTranslatedString("AccountAlias_Info_Title");

		public static string AccountAlias_Loading => Resources.GetTranslatedString("AccountAlias_Loading");

		public static string AccountAlias_MoreActions => Resources.GetTranslatedString("AccountAlias_MoreActions");

		public static string AccountAlias_ReplyTo_Description => Resources.GetTranslatedString("AccountAlias_ReplyTo_Description");

		public static string AccountAlias_ReplyTo_Title => Resources.GetTranslatedString("AccountAlias_ReplyTo_Title");

		public static string AccountAlias_SetPrimaryAction => Resources.GetTranslatedString("AccountAlias_SetPrimaryAction");

		/// <summary>
		/// Two keys hold the singular and plural forms of the alias count. This class returns each
		/// one as stored, so the choice between them and any count put into the text happen outside
		/// it.
		/// </summary>
		public static string AccountAlias_Summary_AliasCountPlural => Resources.GetTranslatedString("AccountAlias_Summary_AliasCountPlural");

		public static string AccountAlias_Summary_AliasCountSingle => Resources.GetTranslatedString("AccountAlias_Summary_AliasCountSingle");

		public static string AccountAlias_Summary_Confirmed => Resources.GetTranslatedString("AccountAlias_Summary_Confirmed");

		public static string AccountAlias_Summary_Denied => Resources.GetTranslatedString("AccountAlias_Summary_Denied");

		public static string AccountAlias_Summary_Unknown => Resources.GetTranslatedString("AccountAlias_Summary_Unknown");

		public static string AccountAlias_SyncErrorTitle => Resources.GetTranslatedString("AccountAlias_SyncErrorTitle");

		public static string AccountAlias_Synchronizing => Resources.GetTranslatedString("AccountAlias_Synchronizing");

		public static string AccountAlias_Status_UnknownDetail => Resources.GetTranslatedString("AccountAlias_Status_UnknownDetail");

		public static string AccountAlias_Status_DeniedDetail => Resources.GetTranslatedString("AccountAlias_Status_DeniedDetail");

		public static string AccountAlias_ReplyToNotSet => Resources.GetTranslatedString("AccountAlias_ReplyToNotSet");

		/// <summary>
		/// The name of this key ends in Format. The text comes back unchanged, so any value is
		/// filled in by whoever reads it.
		/// </summary>
		public static string AccountAlias_ReplyToFormat => Resources.GetTranslatedString("AccountAlias_ReplyToFormat");

		/// <summary>
		/// SmimeOn and SmimeOff are two independent keys, not one text with a toggle.
		/// </summary>
		public static string AccountAlias_SmimeOn => Resources.GetTranslatedString("AccountAlias_SmimeOn");

		public static string AccountAlias_SmimeOff => Resources.GetTranslatedString("AccountAlias_SmimeOff");

		public static string AccountAlias_SigningCertificate_Description => Resources.GetTranslatedString("AccountAlias_SigningCertificate_Description");

		public static string AccountAlias_SigningCertificate_NoneFound => Resources.GetTranslatedString("AccountAlias_SigningCertificate_NoneFound");

		public static string AccountAlias_PrimaryBadge => Resources.GetTranslatedString("AccountAlias_PrimaryBadge");

		public static string AccountCacheReset_Title => Resources.GetTranslatedString("AccountCacheReset_Title");

		public static string AccountCacheReset_Message => Resources.GetTranslatedString("AccountCacheReset_Message");

		public static string AccountContactNameYou => Resources.GetTranslatedString("AccountContactNameYou");

		/// <summary>
		/// The name ends in Format, like AccountAlias_ReplyToFormat. Nothing here fills in a value.
		/// </summary>
		public static string AccountContactNameYouWithAddressFormat => Resources.GetTranslatedString("AccountContactNameYouWithAddressFormat");

		public static string Accessibility_MailItemFlagged => Resources.GetTranslatedString("Accessibility_MailItemFlagged");

		public static string Accessibility_MailItemHasAttachments => Resources.GetTranslatedString("Accessibility_MailItemHasAttachments");

		/// <summary>
		/// The ContentTypeMismatch keys come in three forms: Inline, Title and Message. Each is
		/// looked up separately, so the three stay separate texts.
		/// </summary>
		public static string Attachment_ContentTypeMismatchInline => Resources.GetTranslatedString("Attachment_ContentTypeMismatchInline");

		public static string Attachment_ContentTypeMismatchTitle => Resources.GetTranslatedString("Attachment_ContentTypeMismatchTitle");

		public static string Attachment_ContentTypeMismatchMessage => Resources.GetTranslatedString("Attachment_ContentTypeMismatchMessage");

		public static string Attachment_OpenAnyway => Resources.GetTranslatedString("Attachment_OpenAnyway");

		public static string Attachment_UnknownContentType => Resources.GetTranslatedString("Attachment_UnknownContentType");

		public static string Accessibility_MailItemReadState_Read => Resources.GetTranslatedString("Accessibility_MailItemReadState_Read");

		public static string Accessibility_MailItemReadState_Unread => Resources.GetTranslatedString("Accessibility_MailItemReadState_Unread");

		public static string Accessibility_MailThreadCollapsed => Resources.GetTranslatedString("Accessibility_MailThreadCollapsed");

		public static string Accessibility_MailThreadExpanded => Resources.GetTranslatedString("Accessibility_MailThreadExpanded");

		/// <summary>
		/// The name suggests a message count, but this property returns the stored text with no
		/// number filled in.
		/// </summary>
		public static string Accessibility_MailThreadMessageCount => Resources.GetTranslatedString("Accessibility_MailThreadMessageCount");

		public static string AccountCreationDialog_Completed => Resources.GetTranslatedString("AccountCreationDialog_Completed");

		public static string AccountCreationDialog_FetchingCalendarMetadata => Resources.GetTranslatedString("AccountCreationDialog_FetchingCalendarMetadata");

		public static string AccountCreationDialog_FetchingEvents => Resources.GetTranslatedString("AccountCreationDialog_FetchingEvents");

		public static string AccountCreationDialog_FetchingProfileInformation => Resources.GetTranslatedString("AccountCreationDialog_FetchingProfileInformation");

		/// <summary>
		/// The Google sign-in help text is split across four keys, Row0 to Row3. This class never
		/// joins them, so their order and count are fixed by whoever reads them.
		/// </summary>
		public static string AccountCreationDialog_GoogleAuthHelpClipboardText_Row0 => Resources.GetTranslatedString("AccountCreationDialog_GoogleAuthHelpClipboardText_Row0");

		public static string AccountCreationDialog_GoogleAuthHelpClipboardText_Row1 => Resources.GetTranslatedString("AccountCreationDialog_GoogleAuthHelpClipboardText_Row1");

		public static string AccountCreationDialog_GoogleAuthHelpClipboardText_Row2 => Resources.GetTranslatedString("AccountCreationDialog_GoogleAuthHelpClipboardText_Row2");

		public static string AccountCreationDialog_GoogleAuthHelpClipboardText_Row3 => Resources.GetTranslatedString("AccountCreationDialog_GoogleAuthHelpClipboardText_Row3");

		public static string AccountCreationDialog_Initializing => Resources.GetTranslatedString("AccountCreationDialog_Initializing");

		public static string AccountCreationDialog_PreparingFolders => Resources.GetTranslatedString("AccountCreationDialog_PreparingFolders");

		public static string AccountCreationDialog_SigninIn => Resources.GetTranslatedString("AccountCreationDialog_SigninIn");

		public static string ExternalBrowserAuthenticationDialog_Title => Resources.GetTranslatedString("ExternalBrowserAuthenticationDialog_Title");

		public static string EmbeddedBrowserSignInDialog_Title => Resources.GetTranslatedString("EmbeddedBrowserSignInDialog_Title");

		public static string ExternalBrowserAuthenticationDialog_Message => Resources.GetTranslatedString("ExternalBrowserAuthenticationDialog_Message");

		public static string ExternalBrowserAuthenticationDialog_BrowserNotOpened => Resources.GetTranslatedString("ExternalBrowserAuthenticationDialog_BrowserNotOpened");

		public static string ExternalBrowserAuthenticationDialog_CopyLink => Resources.GetTranslatedString("ExternalBrowserAuthenticationDialog_CopyLink");

		public static string ExternalBrowserAuthenticationDialog_LinkCopied => Resources.GetTranslatedString("ExternalBrowserAuthenticationDialog_LinkCopied");

		public static string AccountCreation_InitialSynchronization_Title => Resources.GetTranslatedString("AccountCreation_InitialSynchronization_Title");

		public static string AccountCreation_InitialSynchronization_Description => Resources.GetTranslatedString("AccountCreation_InitialSynchronization_Description");

		/// <summary>
		/// The 3Months, 6Months, 9Months, Year and Everything keys are labels only. This class
		/// holds no period length or date range.
		/// </summary>
		public static string AccountCreation_InitialSynchronization_3Months => Resources.GetTranslatedString("AccountCreation_InitialSynchronization_3Months");

		public static string AccountCreation_InitialSynchronization_6Months => Resources.GetTranslatedString("AccountCreation_InitialSynchronization_6Months");

		public static string AccountCreation_InitialSynchronization_9Months => Resources.GetTranslatedString("AccountCreation_InitialSynchronization_9Months");

		public static string AccountCreation_InitialSynchronization_Year => Resources.GetTranslatedString("AccountCreation_InitialSynchronization_Year");

		public static string AccountCreation_InitialSynchronization_Everything => Resources.GetTranslatedString("AccountCreation_InitialSynchronization_Everything");

		/// <summary>
		/// This is a separate warning key for the Everything option. It is not part of the
		/// Everything label.
		/// </summary>
		public static string AccountCreation_InitialSynchronization_EverythingWarning => Resources.GetTranslatedString("AccountCreation_InitialSynchronization_EverythingWarning");

		/// <summary>
		/// Purchased has no group prefix. Its key is the bare word and must stay exactly that.
		/// </summary>
		public static string Purchased => Resources.GetTranslatedString("Purchased");

		public static string AccountEditDialog_Message => Resources.GetTranslatedString("AccountEditDialog_Message");

		public static string AccountEditDialog_Title => Resources.GetTranslatedString("AccountEditDialog_Title");

		public static string AccountPickerDialog_Title => Resources.GetTranslatedString("AccountPickerDialog_Title");

		public static string AccountSettingsDialog_AccountName => Resources.GetTranslatedString("AccountSettingsDialog_AccountName");

		public static string AccountSettingsDialog_AccountNamePlaceholder => Resources.GetTranslatedString("AccountSettingsDialog_AccountNamePlaceholder");

		public static string AccountDetailsPage_Title => Resources.GetTranslatedString("AccountDetailsPage_Title");

		public static string AccountDetailsPage_Description => Resources.GetTranslatedString("AccountDetailsPage_Description");

		public static string AccountDetailsPage_ColorPicker_Title => Resources.GetTranslatedString("AccountDetailsPage_ColorPicker_Title");

		public static string AccountDetailsPage_ColorPicker_Description => Resources.GetTranslatedString("AccountDetailsPage_ColorPicker_Description");

		public static string AccountDetailsPage_TabGeneral => Resources.GetTranslatedString("AccountDetailsPage_TabGeneral");

		public static string AccountDetailsPage_TabMail => Resources.GetTranslatedString("AccountDetailsPage_TabMail");

		public static string AccountDetailsPage_TabCalendar => Resources.GetTranslatedString("AccountDetailsPage_TabCalendar");

		public static string AccountDetailsPage_TabPeople => Resources.GetTranslatedString("AccountDetailsPage_TabPeople");

		public static string AccountDetailsPage_TabToDo => Resources.GetTranslatedString("AccountDetailsPage_TabToDo");

		public static string AccountDetailsPage_PeopleSourceTitle => Resources.GetTranslatedString("AccountDetailsPage_PeopleSourceTitle");

		public static string AccountDetailsPage_PeopleSourceDescription => Resources.GetTranslatedString("AccountDetailsPage_PeopleSourceDescription");

		public static string AccountDetailsPage_TasksSourceTitle => Resources.GetTranslatedString("AccountDetailsPage_TasksSourceTitle");

		public static string AccountDetailsPage_TasksSourceDescription => Resources.GetTranslatedString("AccountDetailsPage_TasksSourceDescription");

		public static string AccountDetailsPage_IntegrationSourceLocal => Resources.GetTranslatedString("AccountDetailsPage_IntegrationSourceLocal");

		public static string AccountDetailsPage_IntegrationSourceProvider => Resources.GetTranslatedString("AccountDetailsPage_IntegrationSourceProvider");

		public static string AccountDetailsPage_SenderNameProviderManagedNote => Resources.GetTranslatedString("AccountDetailsPage_SenderNameProviderManagedNote");

		public static string AccountDetailsPage_CalendarListDescription => Resources.GetTranslatedString("AccountDetailsPage_CalendarListDescription");

		public static string AccountDetailsPage_InitialSynchronization_Title => Resources.GetTranslatedString("AccountDetailsPage_InitialSynchronization_Title");

		public static string AccountDetailsPage_InitialSynchronization_Description => Resources.GetTranslatedString("AccountDetailsPage_InitialSynchronization_Description");

		public static string AccountDetailsPage_CapabilityTitle => Resources.GetTranslatedString("AccountDetailsPage_CapabilityTitle");

		public static string AccountDetailsPage_CapabilityDescription => Resources.GetTranslatedString("AccountDetailsPage_CapabilityDescription");

		/// <summary>
		/// A reauthentication message for a change of capability. Whether a change actually needs
		/// sign-in again is not decided here.
		/// </summary>
		public static string AccountDetailsPage_CapabilityReauthenticationMessage => Resources.GetTranslatedString("AccountDetailsPage_CapabilityReauthenticationMessage");

		public static string AccountDetailsPage_TasksTransitionTitle => Resources.GetTranslatedString("AccountDetailsPage_TasksTransitionTitle");

		public static string AccountDetailsPage_EnableTasksConfirmation => Resources.GetTranslatedString("AccountDetailsPage_EnableTasksConfirmation");

		public static string AccountDetailsPage_DisableTasksConfirmation => Resources.GetTranslatedString("AccountDetailsPage_DisableTasksConfirmation");

		public static string AccountDetailsPage_DisableTasksTitle => Resources.GetTranslatedString("AccountDetailsPage_DisableTasksTitle");

		public static string AccountDetailsPage_TasksReauthorizationMessage => Resources.GetTranslatedString("AccountDetailsPage_TasksReauthorizationMessage");

		public static string AccountDetailsPage_ReconnectTasks => Resources.GetTranslatedString("AccountDetailsPage_ReconnectTasks");

		public static string AccountDetailsPage_ProfilePictureTitle => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureTitle");

		public static string AccountDetailsPage_ProfilePictureDescription => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureDescription");

		public static string AccountDetailsPage_ProfilePictureChooseDescription => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureChooseDescription");

		public static string AccountDetailsPage_ProfilePictureChange => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureChange");

		public static string AccountDetailsPage_ProfilePictureRemove => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureRemove");

		public static string AccountDetailsPage_ProfilePictureRefresh => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureRefresh");

		public static string AccountDetailsPage_ProfilePictureBusy => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureBusy");

		public static string AccountDetailsPage_ProfilePictureUpdatedTitle => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureUpdatedTitle");

		public static string AccountDetailsPage_ProfilePictureUpdatedMessage => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureUpdatedMessage");

		public static string AccountDetailsPage_ProfilePictureRemovedTitle => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureRemovedTitle");

		public static string AccountDetailsPage_ProfilePictureRemovedMessage => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureRemovedMessage");

		public static string AccountDetailsPage_ProfilePictureRefreshFailedTitle => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureRefreshFailedTitle");

		public static string AccountDetailsPage_ProfilePictureRefreshFailedMessage => Resources.GetTranslatedString("AccountDetailsPage_ProfilePictureRefreshFailedMessage");

		/// <summary>
		/// The AccountCapability keys name capability labels, including combined ones such as
		/// MailAndCalendar and an empty one, None. They map to no flag or enum value in this class.
		/// </summary>
		public static string AccountCapability_MailOnly => Resources.GetTranslatedString("AccountCapability_MailOnly");

		public static string AccountCapability_CalendarOnly => Resources.GetTranslatedString("AccountCapability_CalendarOnly");

		public static string AccountCapability_MailAndCalendar => Resources.GetTranslatedString("AccountCapability_MailAndCalendar");

		public static string AccountCapability_Mail => Resources.GetTranslatedString("AccountCapability_Mail");

		public static string AccountCapability_Calendar => Resources.GetTranslatedString("AccountCapability_Calendar");

		public static string AccountCapability_People => Resources.GetTranslatedString("AccountCapability_People");

		public static string AccountCapability_ToDo => Resources.GetTranslatedString("AccountCapability_ToDo");

		public static string AccountCapability_None => Resources.GetTranslatedString("AccountCapability_None");

		public static string AccountDetailsPage_CapabilityTransitionTitle => Resources.GetTranslatedString("AccountDetailsPage_CapabilityTransitionTitle");

		public static string AccountDetailsPage_MailTransitionTitle => Resources.GetTranslatedString("AccountDetailsPage_MailTransitionTitle");

		/// <summary>
		/// Mail and Calendar each have a general disable confirmation and a _Device variant. Each
		/// is its own key, and this class does not choose between them.
		/// </summary>
		public static string AccountDetailsPage_DisableMailConfirmation => Resources.GetTranslatedString("AccountDetailsPage_DisableMailConfirmation");

		public static string AccountDetailsPage_DisableMailConfirmation_Device => Resources.GetTranslatedString("AccountDetailsPage_DisableMailConfirmation_Device");

		public static string AccountDetailsPage_CalendarTransitionTitle => Resources.GetTranslatedString("AccountDetailsPage_CalendarTransitionTitle");

		public static string AccountDetailsPage_DisableCalendarConfirmation => Resources.GetTranslatedString("AccountDetailsPage_DisableCalendarConfirmation");

		public static string AccountDetailsPage_DisableCalendarConfirmation_Device => Resources.GetTranslatedString("AccountDetailsPage_DisableCalendarConfirmation_Device");

		public static string AddHyperlink => Resources.GetTranslatedString("AddHyperlink");

		/// <summary>
		/// The AppClose warning has one title key and three message keys, First, Second and
		/// ThirdLine. Nothing here puts the lines in order or joins them.
		/// </summary>
		public static string AppCloseBackgroundSynchronizationWarningTitle => Resources.GetTranslatedString("AppCloseBackgroundSynchronizationWarningTitle");

		public static string AppCloseStartupLaunchDisabledWarningMessageFirstLine => Resources.GetTranslatedString("AppCloseStartupLaunchDisabledWarningMessageFirstLine");

		public static string AppCloseStartupLaunchDisabledWarningMessageSecondLine => Resources.GetTranslatedString("AppCloseStartupLaunchDisabledWarningMessageSecondLine");

		public static string AppCloseStartupLaunchDisabledWarningMessageThirdLine => Resources.GetTranslatedString("AppCloseStartupLaunchDisabledWarningMessageThirdLine");
	}
}
