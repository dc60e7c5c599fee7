namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// Settings a ChangeSetting step can touch.
/// </summary>
public enum AgentSetting
{
    NewMailNotifications,
    QuietHours,
    VoiceAutoConfirm,
    CalendarReminders,
    TaskReminders,
}
