using System.Collections.Generic;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.Api.Contracts.Ai;

/// <summary>
/// Segments carry the mail content; TargetLanguage is always required.
/// </summary>
public sealed record SummarizeRequest(
    IReadOnlyList<MailContentSegment> Segments,
    string TargetLanguage);
