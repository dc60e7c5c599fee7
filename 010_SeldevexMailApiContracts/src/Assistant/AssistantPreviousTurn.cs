using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// The assistant's previous turn, attached so that "do that again", "actually
/// only the first three" and "undo" resolve.
/// </summary>
public sealed record AssistantPreviousTurn(
    string Text,
    List<string>? Actions = null,
    int AgoSeconds = 0);
