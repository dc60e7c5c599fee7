/*
 * Calendar operations a synchronizer performs: create, update, delete and three replies.
 */
namespace Seldevex.Core.Domain.Enums;

public enum CalendarSynchronizerOperation
{
    CreateEvent,
    UpdateEvent,
    DeleteEvent,
    AcceptEvent,
    TentativelyAcceptEvent,
    DeclineEvent,
}
