namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// One step shown in the setup flow, with its kind and visible title.
/// </summary>
public sealed record AccountSetupStepDescriptor(AccountSetupStepKind Kind, string Title);
