/*
 * Models a mail account: addresses, sender name, sort Order, optional merged inbox, provider,
 * custom server settings and preferences, plus calendar and task access flags with their
 * integration sources.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Entities.Shared;

public class MailAccount
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string AuthenticationAddress { get; set; }
    public string SenderName { get; set; }
    public int Order { get; set; }
    public Guid? MergedInboxId { get; set; }
    public MailProviderType ProviderType { get; set; }
    public CustomServerInformation ServerInformation { get; set; }
    public MailAccountPreferences Preferences { get; set; }
    /// <summary>
    /// GetEffectiveCalendarIntegrationSource checks this flag, not IsCalendarAccessGranted. When
    /// the flag is false the result is Local whatever CalendarIntegrationSource holds, so a stored
    /// Native becomes Local; when it is true, the stored source is returned as is.
    /// </summary>
    public bool IsCalendarAccessEnabled { get; set; }
    public bool IsCalendarAccessGranted { get; set; }
    public bool IsTaskAccessGranted { get; set; }
    public AccountIntegrationSource CalendarIntegrationSource { get; set; }
    public AccountIntegrationSource TaskIntegrationSource { get; set; }

    /// <summary>
    /// The calendar source in force: a calendar the user turned off is kept on the device only.
    /// </summary>
    public AccountIntegrationSource GetEffectiveCalendarIntegrationSource()
        => IsCalendarAccessEnabled ? CalendarIntegrationSource : AccountIntegrationSource.Local;
}
