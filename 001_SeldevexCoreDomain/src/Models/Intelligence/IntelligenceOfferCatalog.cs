/*
 * Supplies the fixed perk list and monthly allowance figures for the Seldevex Intelligence offer.
 * Each perk pairs an icon with localized title, description and allowance text, plus a bucket key
 * that ties it to a live usage counter.
 */
namespace Seldevex.Core.Domain.Models.Intelligence;

using Seldevex.Core.Domain.Enums;

/// <summary>
/// Local display catalog for the Seldevex Intelligence subscription offer.
/// </summary>
public static class IntelligenceOfferCatalog
{
    /// <summary>
    /// Plain monthly allowance numbers kept beside the perks; the perk texts come from Translator
    /// resources, not from these values.
    /// </summary>
    public const int IntelligenceMessagesPerMonth = 2_500;
    public const int SummariesPerMonth = 200;
    public const int TranslationsPerMonth = 300;
    public const int RewritesPerMonth = 150;
    public const int VoiceCommandsPerMonth = 300;

    /// <summary>
    /// Builds a new array on each call, so no caller shares or mutates one instance. Buckets must
    /// match usage bucket names: the labels perk has an empty bucket because it has no counter, and
    /// the voice perk reads the "assistant" bucket.
    /// </summary>
    public static IntelligencePerk[] CreatePerks() =>
    [
        new("intelligence", SeldevexIconGlyph.DailyBriefing, Translator.SeldevexIntelligence_Perk_Briefing_Title, Translator.SeldevexIntelligence_Perk_Briefing_Description, Translator.SeldevexIntelligence_Perk_Briefing_Allowance),
        new(string.Empty, SeldevexIconGlyph.Tag, Translator.SeldevexIntelligence_Perk_Labels_Title, Translator.SeldevexIntelligence_Perk_Labels_Description, Translator.SeldevexIntelligence_Perk_Labels_Allowance),
        new("summarize", SeldevexIconGlyph.Note, Translator.SeldevexIntelligence_Perk_Summaries_Title, Translator.SeldevexIntelligence_Perk_Summaries_Description, Translator.SeldevexIntelligence_Perk_Summaries_Allowance),
        new("translate", SeldevexIconGlyph.Translate, Translator.SeldevexIntelligence_Perk_Translations_Title, Translator.SeldevexIntelligence_Perk_Translations_Description, Translator.SeldevexIntelligence_Perk_Translations_Allowance),
        new("rewrite", SeldevexIconGlyph.Edit, Translator.SeldevexIntelligence_Perk_Rewrites_Title, Translator.SeldevexIntelligence_Perk_Rewrites_Description, Translator.SeldevexIntelligence_Perk_Rewrites_Allowance),
        new("assistant", SeldevexIconGlyph.Microphone, Translator.SeldevexIntelligence_Perk_Voice_Title, Translator.SeldevexIntelligence_Perk_Voice_Description, Translator.SeldevexIntelligence_Perk_Voice_Allowance),
    ];
}
