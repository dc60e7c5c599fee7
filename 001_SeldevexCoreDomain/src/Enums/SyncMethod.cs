/*
 * How changes are picked up: Polling, the default, or PushRelay.
 */
namespace Seldevex.Core.Domain.Enums;

public enum SyncMethod
{
    Polling,
    PushRelay
}
