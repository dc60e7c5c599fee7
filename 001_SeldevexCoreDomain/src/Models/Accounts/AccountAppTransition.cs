/*
 * Account transitions: none, turning on or off, or leaving or joining a server.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public enum AccountAppTransition
{
    None,
    TurnOn,
    TurnOff,
    LeaveServer,
    JoinServer
}
