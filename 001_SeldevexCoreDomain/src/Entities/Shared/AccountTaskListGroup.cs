namespace Seldevex.Core.Domain.Entities.Shared;

/// <summary>
/// A folder that task lists are grouped under (AccountTaskList.GroupId).
/// </summary>
public class AccountTaskListGroup
{
    public Guid Id { get; set; }
    public Guid MailAccountId { get; set; }
    public string Title { get; set; }
}
