namespace Seldevex.Agent.Runtime.Clarify;

/// <summary>
/// Which question a clarification asks the user.
/// </summary>
public enum ClarificationKind
{
    PickPerson,
    PickPeople,
    PickSender,
    PickAccount,
    PickContainer,
    ChooseKind,
    ChooseItem,
    ChooseAction,
    ConfirmTime,
    ConfirmForget,
}
