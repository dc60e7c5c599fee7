using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Mail;

/// <summary>
/// A mail rule of an account: conditions on incoming mail of a folder and the actions taken on a match.
/// </summary>
public class MailFilter
{
    public Guid Id { get; set; }
    public Guid MailAccountId { get; set; }
    public MailFilterManagementType ManagementType { get; set; }
    public string Name { get; set; }
    public string SourceRemoteFolderId { get; set; }
    public MailFilterMatchMode MatchMode { get; set; }
    public bool IsEnabled { get; set; }
    /// <summary>
    /// Made by Seldevex (for example by the assistant) rather than read from the provider.
    /// </summary>
    public bool IsSeldevexCreated { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
    public List<MailFilterCondition> Conditions { get; set; } = new();
    public List<MailFilterAction> Actions { get; set; } = new();
}

public class MailFilterCondition
{
    public Guid Id { get; set; }
    public int Order { get; set; }
    public MailFilterConditionField Field { get; set; }
    public MailFilterConditionOperator Operator { get; set; }
    public string Value { get; set; }
}

public class MailFilterAction
{
    public Guid Id { get; set; }
    public int Order { get; set; }
    public MailFilterActionType Type { get; set; }
    public string TargetRemoteFolderId { get; set; }
}
