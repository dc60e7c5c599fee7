namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// Screens an OpenView step can open.
/// </summary>
public enum AgentView
{
    Mail,
    Calendar,
    Tasks,
    Contacts,
    Settings,
    MailRules,
}
