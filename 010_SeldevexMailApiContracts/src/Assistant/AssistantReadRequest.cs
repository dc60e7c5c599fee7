using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// What the client sends to have one request read: the text, how it arrived, the local clock,
/// the locale, the current selection and the previous turns.
/// </summary>
public sealed record AssistantReadRequest(
    string Text,
    AssistantInputKind Input,
    AssistantClock Clock,
    AssistantLocale? Locale = null,
    AssistantSelection? Selection = null,
    List<AssistantPreviousTurn>? Previous = null);
