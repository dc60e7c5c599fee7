using System.Collections.Generic;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.Api.Contracts.Ai;

/// <summary>
/// Cloud translation result containing the detected source language and the
/// produced translations.
/// </summary>
public sealed record AiTranslationResultDto(
    string DetectedSourceLanguage,
    IReadOnlyList<MailTranslation> Translations);
