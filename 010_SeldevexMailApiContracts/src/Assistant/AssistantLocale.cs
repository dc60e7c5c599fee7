using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>Locale info passed alongside the user's text. <c>Ui</c> is the
/// language the app's UI is set to; <c>Expected</c> lists the languages the
/// user is expected to use. Both are BCP-47.</summary>
public sealed record AssistantLocale(
    string? Ui = null,
    List<string>? Expected = null);
