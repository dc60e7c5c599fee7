namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// What kind of items the UI has selected.
/// </summary>
public enum AssistantSelectionKind
{
    Message,
    Event,
    Task,
    Contact,
    Folder
}
