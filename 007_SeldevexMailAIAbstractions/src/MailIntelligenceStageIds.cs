/*
 * Maps each MailIntelligenceStage value to a stable lowercase string id. Any value outside the two
 * handled stages, such as an undefined cast integer, throws ArgumentOutOfRangeException.
 */
using System;

namespace Seldevex.Mail.AI.Abstractions;

public static class MailIntelligenceStageIds
{
    public const string Classification = "classification";
    public const string Enrichment = "enrichment";

    public static string Get(MailIntelligenceStage stage) => stage switch
    {
        MailIntelligenceStage.Classification => Classification,
        MailIntelligenceStage.Enrichment => Enrichment,
        _ => throw new ArgumentOutOfRangeException(nameof(stage))
    };
}
