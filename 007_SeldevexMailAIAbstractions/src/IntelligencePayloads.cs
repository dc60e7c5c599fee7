namespace Seldevex.Mail.AI.Abstractions;

public static class IntelligenceCapabilityIds
{
    /// <summary>
    /// These strings are storage ids; renaming one orphans artifacts already stored under the old
    /// value.
    /// </summary>
    public const string SmartLabels = "smartLabels";
    public const string SimilarMessages = "similarMessages";
    public const string BriefingFact = "briefingFact";
    public const string BriefingHeadline = "briefingHeadline";
    public const string SuggestedReplies = "suggestedReplies";

    /// <summary>
    /// Throws ArgumentOutOfRangeException for any enum value not listed, such as an undefined cast
    /// integer.
    /// </summary>
    public static string GetStorageId(IntelligenceCapability capability) => capability switch
    {
        IntelligenceCapability.SmartLabels => SmartLabels,
        IntelligenceCapability.SimilarMessages => SimilarMessages,
        IntelligenceCapability.BriefingFact => BriefingFact,
        IntelligenceCapability.BriefingHeadline => BriefingHeadline,
        IntelligenceCapability.SuggestedReplies => SuggestedReplies,
        _ => throw new ArgumentOutOfRangeException(nameof(capability))
    };

    /// <summary>
    /// Returns false for null or any unknown id, including ids differing only in case; the out
    /// value is then SmartLabels, so callers must check the result before using it.
    /// </summary>
    public static bool TryParse(string? capabilityId, out IntelligenceCapability capability)
    {
        capability = capabilityId switch
        {
            SmartLabels => IntelligenceCapability.SmartLabels,
            SimilarMessages => IntelligenceCapability.SimilarMessages,
            BriefingFact => IntelligenceCapability.BriefingFact,
            BriefingHeadline => IntelligenceCapability.BriefingHeadline,
            SuggestedReplies => IntelligenceCapability.SuggestedReplies,
            _ => IntelligenceCapability.SmartLabels
        };

        return capabilityId is SmartLabels or SimilarMessages or BriefingFact or BriefingHeadline or SuggestedReplies;
    }
}

public sealed record MessageIntelligence(
    string RemoteMessageId,
    SmartLabelsCapabilityPayload? SmartLabels,
    SimilarMessagesCapabilityPayload? SimilarMessages,
    BriefingFactCapabilityPayload? BriefingFact,
    BriefingHeadlineCapabilityPayload? BriefingHeadline,
    SuggestedRepliesCapabilityPayload? SuggestedReplies);
