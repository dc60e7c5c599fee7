/*
 * Provides unread badge data: a full snapshot, or a single account's unread count.
 */
using System;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Badges;

namespace Seldevex.Core.Domain.Interfaces;

public interface IUnreadBadgeService
{
    Task<UnreadBadgeSnapshot> GetSnapshotAsync();

    Task<int> GetAccountUnreadCountAsync(Guid accountId);
}
