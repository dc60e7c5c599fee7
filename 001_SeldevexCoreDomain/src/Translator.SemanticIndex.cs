namespace Seldevex.Core.Domain;

public partial class Translator
{
    /// <summary>
    /// Each property reads its text through Resources.GetTranslatedString on every access and
    /// stores nothing, so the value follows whatever the resource lookup returns at the moment of
    /// the read. The key literal is the only link to the resource entry. Renaming a property leaves
    /// its key unchanged, and editing a key without editing the resource entry breaks the lookup.
    /// In every property shown here the key equals the property name, and new entries should keep
    /// that match.
    /// </summary>
    public static string Intelligence_ResultKeyLost { get { return Resources.GetTranslatedString("Intelligence_ResultKeyLost"); } }

    public static string Intelligence_ResultKeyUnavailable { get { return Resources.GetTranslatedString("Intelligence_ResultKeyUnavailable"); } }

    /// <summary>
    /// The quota strings are fetched separately from the quota data. This class only supplies
    /// wording, so whether a quota screen shows usage, cached or unavailable text is decided by the
    /// caller.
    /// </summary>
    public static string Intelligence_QuotaTitle { get { return Resources.GetTranslatedString("Intelligence_QuotaTitle"); } }

    public static string Intelligence_QuotaUsage { get { return Resources.GetTranslatedString("Intelligence_QuotaUsage"); } }

    public static string Intelligence_QuotaCached { get { return Resources.GetTranslatedString("Intelligence_QuotaCached"); } }

    public static string Intelligence_HeadlineLanguage { get { return Resources.GetTranslatedString("Intelligence_HeadlineLanguage"); } }

    public static string Intelligence_HeadlineLanguageMismatch { get { return Resources.GetTranslatedString("Intelligence_HeadlineLanguageMismatch"); } }

    public static string Intelligence_DontAskAgain { get { return Resources.GetTranslatedString("Intelligence_DontAskAgain"); } }

    public static string Intelligence_HeadlineTranslationInProgress { get { return Resources.GetTranslatedString("Intelligence_HeadlineTranslationInProgress"); } }

    public static string Intelligence_ActionCopyCode { get { return Resources.GetTranslatedString("Intelligence_ActionCopyCode"); } }

    public static string Intelligence_QuotaUnavailable { get { return Resources.GetTranslatedString("Intelligence_QuotaUnavailable"); } }

    public static string Intelligence_SynchronizationTitle { get { return Resources.GetTranslatedString("Intelligence_SynchronizationTitle"); } }

    public static string Intelligence_DataManagementTitle { get { return Resources.GetTranslatedString("Intelligence_DataManagementTitle"); } }

    /// <summary>
    /// The SemanticIndex_Range* keys and the SemanticIndex_Coverage* keys are distinct entries even
    /// where their names look alike, for example RangeOneWeek and CoveragePeriodOneWeek. Changing
    /// one does not change the other.
    /// </summary>
    public static string SemanticIndex_RangeTitle { get { return Resources.GetTranslatedString("SemanticIndex_RangeTitle"); } }

    public static string SemanticIndex_RangeDescription { get { return Resources.GetTranslatedString("SemanticIndex_RangeDescription"); } }

    public static string SemanticIndex_FoldersTitle { get { return Resources.GetTranslatedString("SemanticIndex_FoldersTitle"); } }

    public static string SemanticIndex_FoldersPickerTitle { get { return Resources.GetTranslatedString("SemanticIndex_FoldersPickerTitle"); } }

    public static string SemanticIndex_FoldersNoneSelected { get { return Resources.GetTranslatedString("SemanticIndex_FoldersNoneSelected"); } }

    public static string SemanticIndex_FoldersPick { get { return Resources.GetTranslatedString("SemanticIndex_FoldersPick"); } }

    public static string SemanticIndex_CoverageTitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageTitle"); } }

    public static string SemanticIndex_CoverageDateRange { get { return Resources.GetTranslatedString("SemanticIndex_CoverageDateRange"); } }

    public static string SemanticIndex_CoverageLatestMessages { get { return Resources.GetTranslatedString("SemanticIndex_CoverageLatestMessages"); } }

    public static string SemanticIndex_CoverageFolder { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFolder"); } }

    public static string SemanticIndex_CoverageInfo { get { return Resources.GetTranslatedString("SemanticIndex_CoverageInfo"); } }

    public static string SemanticIndex_CoverageGroupTitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageGroupTitle"); } }

    public static string SemanticIndex_CoverageIndexedDataGroupTitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageIndexedDataGroupTitle"); } }

    public static string SemanticIndex_CoverageIndexedDataGroupDescription { get { return Resources.GetTranslatedString("SemanticIndex_CoverageIndexedDataGroupDescription"); } }

    public static string SemanticIndex_CoverageFeaturesGroupTitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFeaturesGroupTitle"); } }

    public static string SemanticIndex_CoverageFeaturesGroupDescription { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFeaturesGroupDescription"); } }

    /// <summary>
    /// The default-rule strings come as a title plus separate "all follow" and "overrides"
    /// variants. The caller picks one, and each needs its own resource entry.
    /// </summary>
    public static string SemanticIndex_CoverageDefaultRuleTitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageDefaultRuleTitle"); } }

    public static string SemanticIndex_CoverageDefaultRuleAllFollow { get { return Resources.GetTranslatedString("SemanticIndex_CoverageDefaultRuleAllFollow"); } }

    public static string SemanticIndex_CoverageDefaultRuleOverrides { get { return Resources.GetTranslatedString("SemanticIndex_CoverageDefaultRuleOverrides"); } }

    public static string SemanticIndex_CoverageDefaultRuleDialogTitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageDefaultRuleDialogTitle"); } }

    public static string SemanticIndex_CoverageDefaultRuleDialogSubtitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageDefaultRuleDialogSubtitle"); } }

    public static string SemanticIndex_CoverageFolderDialogTitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFolderDialogTitle"); } }

    public static string SemanticIndex_CoverageOwnRuleBadge { get { return Resources.GetTranslatedString("SemanticIndex_CoverageOwnRuleBadge"); } }

    public static string SemanticIndex_CoverageChangeButton { get { return Resources.GetTranslatedString("SemanticIndex_CoverageChangeButton"); } }

    public static string SemanticIndex_CoverageEditFolderTooltip { get { return Resources.GetTranslatedString("SemanticIndex_CoverageEditFolderTooltip"); } }

    public static string SemanticIndex_CoverageToday { get { return Resources.GetTranslatedString("SemanticIndex_CoverageToday"); } }

    public static string SemanticIndex_CoverageCustom { get { return Resources.GetTranslatedString("SemanticIndex_CoverageCustom"); } }

    public static string SemanticIndex_CoverageCustomRange { get { return Resources.GetTranslatedString("SemanticIndex_CoverageCustomRange"); } }

    public static string SemanticIndex_CoverageCountNewest { get { return Resources.GetTranslatedString("SemanticIndex_CoverageCountNewest"); } }

    /// <summary>
    /// PresetWithCount, CountNewest and similar names read as if they carry values, but these
    /// properties return the raw resource text without applying any arguments. Any placeholder
    /// filling happens in the caller.
    /// </summary>
    public static string SemanticIndex_CoveragePresetWithCount { get { return Resources.GetTranslatedString("SemanticIndex_CoveragePresetWithCount"); } }

    /// <summary>
    /// The CoveragePeriod* keys cover week, month, three months, six months and year. Adding a
    /// period needs a new property and a new resource entry, because nothing here builds a key from
    /// a value.
    /// </summary>
    public static string SemanticIndex_CoveragePeriodOneWeek { get { return Resources.GetTranslatedString("SemanticIndex_CoveragePeriodOneWeek"); } }

    public static string SemanticIndex_CoveragePeriodOneMonth { get { return Resources.GetTranslatedString("SemanticIndex_CoveragePeriodOneMonth"); } }

    public static string SemanticIndex_CoveragePeriodThreeMonths { get { return Resources.GetTranslatedString("SemanticIndex_CoveragePeriodThreeMonths"); } }

    public static string SemanticIndex_CoveragePeriodSixMonths { get { return Resources.GetTranslatedString("SemanticIndex_CoveragePeriodSixMonths"); } }

    public static string SemanticIndex_CoveragePeriodOneYear { get { return Resources.GetTranslatedString("SemanticIndex_CoveragePeriodOneYear"); } }

    public static string SemanticIndex_CoverageResultDetail { get { return Resources.GetTranslatedString("SemanticIndex_CoverageResultDetail"); } }

    public static string SemanticIndex_CoverageResultDetailNoReach { get { return Resources.GetTranslatedString("SemanticIndex_CoverageResultDetailNoReach"); } }

    public static string SemanticIndex_CoverageApplyToEveryFolder { get { return Resources.GetTranslatedString("SemanticIndex_CoverageApplyToEveryFolder"); } }

    public static string SemanticIndex_CoverageNewMailTitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageNewMailTitle"); } }

    public static string SemanticIndex_CoverageNewMailDescription { get { return Resources.GetTranslatedString("SemanticIndex_CoverageNewMailDescription"); } }

    public static string SemanticIndex_CoverageIncludedFolders { get { return Resources.GetTranslatedString("SemanticIndex_CoverageIncludedFolders"); } }

    public static string SemanticIndex_CoverageIncludedFoldersDescription { get { return Resources.GetTranslatedString("SemanticIndex_CoverageIncludedFoldersDescription"); } }

    public static string SemanticIndex_CoverageMessageCount { get { return Resources.GetTranslatedString("SemanticIndex_CoverageMessageCount"); } }

    public static string SemanticIndex_CoverageAvailableMessages { get { return Resources.GetTranslatedString("SemanticIndex_CoverageAvailableMessages"); } }

    public static string SemanticIndex_CoverageCoveredMessages { get { return Resources.GetTranslatedString("SemanticIndex_CoverageCoveredMessages"); } }

    public static string SemanticIndex_CoverageSelectedMessages { get { return Resources.GetTranslatedString("SemanticIndex_CoverageSelectedMessages"); } }

    public static string SemanticIndex_CoverageTotalSummary { get { return Resources.GetTranslatedString("SemanticIndex_CoverageTotalSummary"); } }

    public static string SemanticIndex_CoverageFolderPlanSummary { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFolderPlanSummary"); } }

    public static string SemanticIndex_CoverageModeTitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageModeTitle"); } }

    public static string SemanticIndex_CoverageModeDateRange { get { return Resources.GetTranslatedString("SemanticIndex_CoverageModeDateRange"); } }

    public static string SemanticIndex_CoverageModeDateRangeDescription { get { return Resources.GetTranslatedString("SemanticIndex_CoverageModeDateRangeDescription"); } }

    public static string SemanticIndex_CoverageModeLatestCount { get { return Resources.GetTranslatedString("SemanticIndex_CoverageModeLatestCount"); } }

    public static string SemanticIndex_CoverageModeLatestCountDescription { get { return Resources.GetTranslatedString("SemanticIndex_CoverageModeLatestCountDescription"); } }

    public static string SemanticIndex_CoveragePeriod { get { return Resources.GetTranslatedString("SemanticIndex_CoveragePeriod"); } }

    public static string SemanticIndex_CoverageFrom { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFrom"); } }

    public static string SemanticIndex_CoverageThrough { get { return Resources.GetTranslatedString("SemanticIndex_CoverageThrough"); } }

    public static string SemanticIndex_CoverageNewestCount { get { return Resources.GetTranslatedString("SemanticIndex_CoverageNewestCount"); } }

    public static string SemanticIndex_CoverageCountAll { get { return Resources.GetTranslatedString("SemanticIndex_CoverageCountAll"); } }

    public static string SemanticIndex_CoverageReachesBack { get { return Resources.GetTranslatedString("SemanticIndex_CoverageReachesBack"); } }

    public static string SemanticIndex_CoverageNothingSelected { get { return Resources.GetTranslatedString("SemanticIndex_CoverageNothingSelected"); } }

    public static string SemanticIndex_CoverageRuleLatest { get { return Resources.GetTranslatedString("SemanticIndex_CoverageRuleLatest"); } }

    public static string SemanticIndex_CoverageRuleLastPeriod { get { return Resources.GetTranslatedString("SemanticIndex_CoverageRuleLastPeriod"); } }

    public static string SemanticIndex_CoverageRuleCustomRange { get { return Resources.GetTranslatedString("SemanticIndex_CoverageRuleCustomRange"); } }

    public static string SemanticIndex_CoverageRemoveFolder { get { return Resources.GetTranslatedString("SemanticIndex_CoverageRemoveFolder"); } }

    public static string SemanticIndex_CoverageDone { get { return Resources.GetTranslatedString("SemanticIndex_CoverageDone"); } }

    public static string SemanticIndex_CoverageEditorPageDescription { get { return Resources.GetTranslatedString("SemanticIndex_CoverageEditorPageDescription"); } }

    public static string SemanticIndex_CoverageFolderIncludedBadge { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFolderIncludedBadge"); } }

    public static string SemanticIndex_CoverageFolderEmptyNotice { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFolderEmptyNotice"); } }

    public static string SemanticIndex_CoverageClearFolder { get { return Resources.GetTranslatedString("SemanticIndex_CoverageClearFolder"); } }

    public static string SemanticIndex_CoverageClearFolderTooltip { get { return Resources.GetTranslatedString("SemanticIndex_CoverageClearFolderTooltip"); } }

    public static string SemanticIndex_CoverageEditorTitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageEditorTitle"); } }

    public static string SemanticIndex_CoverageEditorTotals { get { return Resources.GetTranslatedString("SemanticIndex_CoverageEditorTotals"); } }

    public static string SemanticIndex_CoverageEditorScope { get { return Resources.GetTranslatedString("SemanticIndex_CoverageEditorScope"); } }

    public static string SemanticIndex_CoverageNoFoldersSelected { get { return Resources.GetTranslatedString("SemanticIndex_CoverageNoFoldersSelected"); } }

    public static string SemanticIndex_CoverageFolderNodeName { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFolderNodeName"); } }

    public static string SemanticIndex_CoverageFolderBandSummary { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFolderBandSummary"); } }

    public static string SemanticIndex_CoverageFolderExcluded { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFolderExcluded"); } }

    public static string SemanticIndex_CoverageReachesBackTo { get { return Resources.GetTranslatedString("SemanticIndex_CoverageReachesBackTo"); } }

    public static string SemanticIndex_CoverageNewestEdge { get { return Resources.GetTranslatedString("SemanticIndex_CoverageNewestEdge"); } }

    /// <summary>
    /// The three band keys, Indexed, ToIndex and Outside, are separate lookups. A display that
    /// shows all three makes three resource reads.
    /// </summary>
    public static string SemanticIndex_CoverageBandIndexed { get { return Resources.GetTranslatedString("SemanticIndex_CoverageBandIndexed"); } }

    public static string SemanticIndex_CoverageBandToIndex { get { return Resources.GetTranslatedString("SemanticIndex_CoverageBandToIndex"); } }

    public static string SemanticIndex_CoverageBandOutside { get { return Resources.GetTranslatedString("SemanticIndex_CoverageBandOutside"); } }

    public static string SemanticIndex_CoverageHistogramName { get { return Resources.GetTranslatedString("SemanticIndex_CoverageHistogramName"); } }

    public static string SemanticIndex_CoverageApplyToAll { get { return Resources.GetTranslatedString("SemanticIndex_CoverageApplyToAll"); } }

    public static string SemanticIndex_CoverageEmptyTitle { get { return Resources.GetTranslatedString("SemanticIndex_CoverageEmptyTitle"); } }

    public static string SemanticIndex_CoverageEmptyDescription { get { return Resources.GetTranslatedString("SemanticIndex_CoverageEmptyDescription"); } }

    public static string SemanticIndex_CoverageFolderRowName { get { return Resources.GetTranslatedString("SemanticIndex_CoverageFolderRowName"); } }

    public static string SemanticIndex_SelectedRangeSummary { get { return Resources.GetTranslatedString("SemanticIndex_SelectedRangeSummary"); } }

    public static string SemanticIndex_NoAvailableMessages { get { return Resources.GetTranslatedString("SemanticIndex_NoAvailableMessages"); } }

    /// <summary>
    /// The Range* set includes OnlyNew and Everything alongside the fixed periods.
    /// EverythingWarning is a separate key and is not returned by RangeEverything.
    /// </summary>
    public static string SemanticIndex_RangeOnlyNew { get { return Resources.GetTranslatedString("SemanticIndex_RangeOnlyNew"); } }

    public static string SemanticIndex_RangeOneWeek { get { return Resources.GetTranslatedString("SemanticIndex_RangeOneWeek"); } }

    public static string SemanticIndex_RangeOneMonth { get { return Resources.GetTranslatedString("SemanticIndex_RangeOneMonth"); } }

    public static string SemanticIndex_RangeThreeMonths { get { return Resources.GetTranslatedString("SemanticIndex_RangeThreeMonths"); } }

    public static string SemanticIndex_RangeSixMonths { get { return Resources.GetTranslatedString("SemanticIndex_RangeSixMonths"); } }

    public static string SemanticIndex_RangeOneYear { get { return Resources.GetTranslatedString("SemanticIndex_RangeOneYear"); } }

    public static string SemanticIndex_RangeEverything { get { return Resources.GetTranslatedString("SemanticIndex_RangeEverything"); } }

    public static string SemanticIndex_EverythingWarning { get { return Resources.GetTranslatedString("SemanticIndex_EverythingWarning"); } }

    public static string SemanticIndex_NewMessagesTitle { get { return Resources.GetTranslatedString("SemanticIndex_NewMessagesTitle"); } }

    public static string SemanticIndex_NewMessagesDescription { get { return Resources.GetTranslatedString("SemanticIndex_NewMessagesDescription"); } }

    public static string SemanticIndex_AutomaticNewMessages { get { return Resources.GetTranslatedString("SemanticIndex_AutomaticNewMessages"); } }

    public static string SemanticIndex_ManualNewMessages { get { return Resources.GetTranslatedString("SemanticIndex_ManualNewMessages"); } }

    public static string SemanticIndex_DailyBriefingTitle { get { return Resources.GetTranslatedString("SemanticIndex_DailyBriefingTitle"); } }

    public static string SemanticIndex_DailyBriefingDescription { get { return Resources.GetTranslatedString("SemanticIndex_DailyBriefingDescription"); } }

    public static string SemanticIndex_IntelligenceIndicatorsTitle { get { return Resources.GetTranslatedString("SemanticIndex_IntelligenceIndicatorsTitle"); } }

    public static string SemanticIndex_IntelligenceIndicatorsDescription { get { return Resources.GetTranslatedString("SemanticIndex_IntelligenceIndicatorsDescription"); } }

    public static string IntelligenceSettings_Priority { get { return Resources.GetTranslatedString("IntelligenceSettings_Priority"); } }

    public static string IntelligenceSettings_BriefingFact { get { return Resources.GetTranslatedString("IntelligenceSettings_BriefingFact"); } }

    /// <summary>
    /// PlanCalculating, PlanEmpty and PlanSummary are independent texts. Which one appears is not
    /// decided here.
    /// </summary>
    public static string SemanticIndex_PlanCalculating { get { return Resources.GetTranslatedString("SemanticIndex_PlanCalculating"); } }

    public static string SemanticIndex_PlanEmpty { get { return Resources.GetTranslatedString("SemanticIndex_PlanEmpty"); } }

    public static string SemanticIndex_PlanSummary { get { return Resources.GetTranslatedString("SemanticIndex_PlanSummary"); } }

    public static string SemanticIndex_ProgressTitle { get { return Resources.GetTranslatedString("SemanticIndex_ProgressTitle"); } }

    public static string SemanticIndex_StartButton { get { return Resources.GetTranslatedString("SemanticIndex_StartButton"); } }

    public static string SemanticIndex_ContinueButton { get { return Resources.GetTranslatedString("SemanticIndex_ContinueButton"); } }

    public static string SemanticIndex_CancelIndexing { get { return Resources.GetTranslatedString("SemanticIndex_CancelIndexing"); } }

    public static string SemanticIndex_CompletedNotificationTitle { get { return Resources.GetTranslatedString("SemanticIndex_CompletedNotificationTitle"); } }

    public static string SemanticIndex_CompletedNotificationMessage { get { return Resources.GetTranslatedString("SemanticIndex_CompletedNotificationMessage"); } }

    public static string SemanticIndex_ResetRangeTitle { get { return Resources.GetTranslatedString("SemanticIndex_ResetRangeTitle"); } }

    public static string SemanticIndex_ResetRangeMessage { get { return Resources.GetTranslatedString("SemanticIndex_ResetRangeMessage"); } }

    public static string SemanticIndex_ResetRangeConfirm { get { return Resources.GetTranslatedString("SemanticIndex_ResetRangeConfirm"); } }

    /// <summary>
    /// Semantic and online partial-search notices use separate key prefixes, SemanticSearch_ and
    /// OnlineSearch_, and do not share entries.
    /// </summary>
    public static string SemanticSearch_PartialTitle { get { return Resources.GetTranslatedString("SemanticSearch_PartialTitle"); } }

    public static string SemanticSearch_PartialMessage { get { return Resources.GetTranslatedString("SemanticSearch_PartialMessage"); } }

    public static string SemanticSearch_OmittedAccountsMessage { get { return Resources.GetTranslatedString("SemanticSearch_OmittedAccountsMessage"); } }

    public static string OnlineSearch_PartialTitle { get { return Resources.GetTranslatedString("OnlineSearch_PartialTitle"); } }

    public static string OnlineSearch_PartialMessage { get { return Resources.GetTranslatedString("OnlineSearch_PartialMessage"); } }

    public static string SemanticIndex_UpgradeMessage { get { return Resources.GetTranslatedString("SemanticIndex_UpgradeMessage"); } }

    public static string SemanticIndex_UpgradeButton { get { return Resources.GetTranslatedString("SemanticIndex_UpgradeButton"); } }

    public static string SemanticIndex_UpgradeInProgress { get { return Resources.GetTranslatedString("SemanticIndex_UpgradeInProgress"); } }

    public static string SemanticIndex_BackgroundNotice { get { return Resources.GetTranslatedString("SemanticIndex_BackgroundNotice"); } }

    public static string SemanticIndex_IndexingInfoBarTitle { get { return Resources.GetTranslatedString("SemanticIndex_IndexingInfoBarTitle"); } }

    public static string SemanticIndex_IndexingInfoBarMessage { get { return Resources.GetTranslatedString("SemanticIndex_IndexingInfoBarMessage"); } }

    /// <summary>
    /// Minutes and seconds are separate keys. The caller chooses the unit, and this class does no
    /// conversion.
    /// </summary>
    public static string SemanticIndex_DurationMinutes { get { return Resources.GetTranslatedString("SemanticIndex_DurationMinutes"); } }

    public static string SemanticIndex_DurationSeconds { get { return Resources.GetTranslatedString("SemanticIndex_DurationSeconds"); } }

    public static string SemanticIndex_PausedForSync { get { return Resources.GetTranslatedString("SemanticIndex_PausedForSync"); } }

    public static string SemanticIndex_PausedForQuota { get { return Resources.GetTranslatedString("SemanticIndex_PausedForQuota"); } }

    /// <summary>
    /// The Reader* keys are five separate state labels: Index, Queued, Indexing, Indexed and Retry.
    /// Adding a state needs a matching property and resource entry.
    /// </summary>
    public static string SemanticIndex_ReaderIndex { get { return Resources.GetTranslatedString("SemanticIndex_ReaderIndex"); } }

    public static string SemanticIndex_ReaderQueued { get { return Resources.GetTranslatedString("SemanticIndex_ReaderQueued"); } }

    public static string SemanticIndex_ReaderIndexing { get { return Resources.GetTranslatedString("SemanticIndex_ReaderIndexing"); } }

    public static string SemanticIndex_ReaderIndexed { get { return Resources.GetTranslatedString("SemanticIndex_ReaderIndexed"); } }

    public static string SemanticIndex_ReaderRetry { get { return Resources.GetTranslatedString("SemanticIndex_ReaderRetry"); } }

    public static string SemanticIndex_SectionIndexing { get { return Resources.GetTranslatedString("SemanticIndex_SectionIndexing"); } }

    public static string SemanticIndex_SectionStorageUsage { get { return Resources.GetTranslatedString("SemanticIndex_SectionStorageUsage"); } }

    public static string SemanticIndex_HeroIndexStatus { get { return Resources.GetTranslatedString("SemanticIndex_HeroIndexStatus"); } }

    public static string SemanticIndex_HeroQuotaTitle { get { return Resources.GetTranslatedString("SemanticIndex_HeroQuotaTitle"); } }

    /// <summary>
    /// The Hero state labels are separate lookups for up to date, indexing, off, attention and
    /// pending. The mapping from an index state to a label lives outside this class.
    /// </summary>
    public static string SemanticIndex_HeroStateUpToDate { get { return Resources.GetTranslatedString("SemanticIndex_HeroStateUpToDate"); } }

    public static string SemanticIndex_HeroStateIndexing { get { return Resources.GetTranslatedString("SemanticIndex_HeroStateIndexing"); } }

    public static string SemanticIndex_HeroStateOff { get { return Resources.GetTranslatedString("SemanticIndex_HeroStateOff"); } }

    public static string SemanticIndex_HeroStateAttention { get { return Resources.GetTranslatedString("SemanticIndex_HeroStateAttention"); } }

    public static string SemanticIndex_HeroStatePending { get { return Resources.GetTranslatedString("SemanticIndex_HeroStatePending"); } }

    public static string SemanticIndex_CoverageIndexedMessages { get { return Resources.GetTranslatedString("SemanticIndex_CoverageIndexedMessages"); } }

    public static string SemanticIndex_CoverageIndexSize { get { return Resources.GetTranslatedString("SemanticIndex_CoverageIndexSize"); } }

    /// <summary>
    /// The SeldevexAccount_ consent keys sit in this same partial class as the intelligence strings.
    /// Any part of the program that reads Translator can use them.
    /// </summary>
    public static string SeldevexAccount_ConsentNavigationTitle { get { return Resources.GetTranslatedString("SeldevexAccount_ConsentNavigationTitle"); } }

    public static string SeldevexAccount_ConsentNavigationDescription { get { return Resources.GetTranslatedString("SeldevexAccount_ConsentNavigationDescription"); } }

    public static string SeldevexAccount_ConsentPageTitle { get { return Resources.GetTranslatedString("SeldevexAccount_ConsentPageTitle"); } }

    public static string SeldevexAccount_IntelligenceConsentTitle { get { return Resources.GetTranslatedString("SeldevexAccount_IntelligenceConsentTitle"); } }

    public static string SeldevexAccount_IntelligenceConsentDescription { get { return Resources.GetTranslatedString("SeldevexAccount_IntelligenceConsentDescription"); } }

    public static string SeldevexAccount_IntelligenceConsentPolicyTitle { get { return Resources.GetTranslatedString("SeldevexAccount_IntelligenceConsentPolicyTitle"); } }

    public static string SeldevexAccount_IntelligenceConsentPolicyNotice { get { return Resources.GetTranslatedString("SeldevexAccount_IntelligenceConsentPolicyNotice"); } }

    public static string SeldevexAccount_IntelligenceConsentDisableTitle { get { return Resources.GetTranslatedString("SeldevexAccount_IntelligenceConsentDisableTitle"); } }

    public static string SeldevexAccount_IntelligenceConsentDisableMessage { get { return Resources.GetTranslatedString("SeldevexAccount_IntelligenceConsentDisableMessage"); } }

    /// <summary>
    /// DeletionPending and DeletionFailed are separate entries, and their wording does not depend
    /// on any result from a deletion call.
    /// </summary>
    public static string SeldevexAccount_IntelligenceConsentDeletionPending { get { return Resources.GetTranslatedString("SeldevexAccount_IntelligenceConsentDeletionPending"); } }

    public static string SeldevexAccount_IntelligenceConsentDeletionFailed { get { return Resources.GetTranslatedString("SeldevexAccount_IntelligenceConsentDeletionFailed"); } }

    public static string SeldevexAccount_IntelligenceConsentGranted { get { return Resources.GetTranslatedString("SeldevexAccount_IntelligenceConsentGranted"); } }

    public static string SeldevexAccount_IntelligenceConsentNotGranted { get { return Resources.GetTranslatedString("SeldevexAccount_IntelligenceConsentNotGranted"); } }

    public static string SeldevexIntelligence_SettingsTitle { get { return Resources.GetTranslatedString("SeldevexIntelligence_SettingsTitle"); } }

    public static string SeldevexIntelligence_SettingsDescription { get { return Resources.GetTranslatedString("SeldevexIntelligence_SettingsDescription"); } }

    public static string SeldevexIntelligence_PromotionTitle { get { return Resources.GetTranslatedString("SeldevexIntelligence_PromotionTitle"); } }

    public static string SeldevexIntelligence_PromotionDescription { get { return Resources.GetTranslatedString("SeldevexIntelligence_PromotionDescription"); } }

    public static string SeldevexIntelligence_AccountRequired { get { return Resources.GetTranslatedString("SeldevexIntelligence_AccountRequired"); } }

    public static string SeldevexIntelligence_SubscriptionTitle { get { return Resources.GetTranslatedString("SeldevexIntelligence_SubscriptionTitle"); } }

    public static string SeldevexIntelligence_MailboxesTitle { get { return Resources.GetTranslatedString("SeldevexIntelligence_MailboxesTitle"); } }

    public static string SeldevexIntelligence_MailboxesDescription { get { return Resources.GetTranslatedString("SeldevexIntelligence_MailboxesDescription"); } }

    public static string SeldevexIntelligence_Updating { get { return Resources.GetTranslatedString("SeldevexIntelligence_Updating"); } }

    public static string SeldevexIntelligence_CachedRefreshFailed { get { return Resources.GetTranslatedString("SeldevexIntelligence_CachedRefreshFailed"); } }

    public static string SeldevexIntelligence_EnableMailbox { get { return Resources.GetTranslatedString("SeldevexIntelligence_EnableMailbox"); } }

    public static string SeldevexIntelligence_MailboxEnabled { get { return Resources.GetTranslatedString("SeldevexIntelligence_MailboxEnabled"); } }

    public static string SeldevexIntelligence_MailboxToggleUnavailable { get { return Resources.GetTranslatedString("SeldevexIntelligence_MailboxToggleUnavailable"); } }

    /// <summary>
    /// CoverageBucketTooltip is declared after the SeldevexIntelligence group. Declaration order has no
    /// effect on lookup, so entries can be grouped by key prefix without changing behavior.
    /// </summary>
    public static string SemanticIndex_CoverageBucketTooltip { get { return Resources.GetTranslatedString("SemanticIndex_CoverageBucketTooltip"); } }

    /// <summary>
    /// The Transport and Process consent entries use the same SeldevexAccount_ prefix as the other
    /// consent keys. Only Transport has both a title and a description among the properties shown
    /// here.
    /// </summary>
    public static string SeldevexAccount_TransportConsentTitle { get { return Resources.GetTranslatedString("SeldevexAccount_TransportConsentTitle"); } }

    public static string SeldevexAccount_TransportConsentDescription { get { return Resources.GetTranslatedString("SeldevexAccount_TransportConsentDescription"); } }

    public static string SeldevexAccount_ProcessConsentTitle { get { return Resources.GetTranslatedString("SeldevexAccount_ProcessConsentTitle"); } }
}
