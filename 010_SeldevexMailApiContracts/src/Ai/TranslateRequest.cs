using System.Collections.Generic;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.Api.Contracts.Ai;

/// <summary>
/// SourceLanguage may be null; TargetLanguage is always required.
/// </summary>
public sealed record TranslateRequest(
    IReadOnlyList<MailContentSegment> Segments,
    string? SourceLanguage,
    string TargetLanguage);
