/*
 * Reports an account's DownloadedEvents and DeletedEvents counts after task synchronization.
 */
namespace Seldevex.Core.Domain.Models.Synchronization;

public class TaskSynchronizationResult
{
    public Guid AccountId { get; set; }
    public int DownloadedEvents { get; set; }
    public int DeletedEvents { get; set; }
}
