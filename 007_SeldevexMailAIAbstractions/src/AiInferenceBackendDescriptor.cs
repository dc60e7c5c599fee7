namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// SupportedModelProfiles is a set, so each profile name appears once.
/// </summary>
public sealed record AiInferenceBackendDescriptor(
    string BackendId,
    AiExecutionTarget ExecutionTarget,
    bool SupportsStructuredOutput,
    IReadOnlySet<string> SupportedModelProfiles);
