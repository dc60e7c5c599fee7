/*
 * Converts intelligence stages to and from their text identifiers and lists the result format
 * versions that are accepted. IsSupported accepts only 1 and 2.
 */
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.Contracts.Intelligence;

public static class MailIntelligenceFormatVersions
{
    public const int Legacy = 1;
    public const int Current = 2;

    public static bool IsSupported(int formatVersion)
        => formatVersion == Legacy || formatVersion == Current;
}

public static class MailIntelligenceStages
{
    /// <summary>
    /// Matching is exact and case-sensitive. Null or any other text returns false and sets stage to
    /// its default.
    /// </summary>
    public static bool TryParse(string? value, out MailIntelligenceStage stage)
    {
        switch (value)
        {
            case "classification":
                stage = MailIntelligenceStage.Classification;
                return true;
            case "enrichment":
                stage = MailIntelligenceStage.Enrichment;
                return true;
            default:
                stage = default;
                return false;
        }
    }

    /// <summary>
    /// Formatting goes through MailIntelligenceStageIds rather than the literals that TryParse
    /// matches.
    /// </summary>
    public static string ToId(MailIntelligenceStage stage) => MailIntelligenceStageIds.Get(stage);
}
