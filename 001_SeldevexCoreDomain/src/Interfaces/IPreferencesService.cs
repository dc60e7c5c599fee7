/*
 * Preferences the app reads, a few also writable: the sync method, notification, reminder and
 * voice toggles, working hours, the translation language, and remembered calendar, task list and
 * address book ids. PreferenceChanged passes the name of the preference that changed.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Interfaces;

public interface IPreferencesService
{
    SyncMethod SyncMethod { get; }

    bool AreNewMailNotificationsEnabled { get; set; }
    bool AreQuietHoursEnabled { get; set; }
    bool AreCalendarRemindersEnabled { get; set; }
    bool AreTaskRemindersEnabled { get; set; }
    bool IsVoiceAutoConfirmEnabled { get; set; }
    bool IsWorkingHoursEnabled { get; }
    TimeSpan WorkingHourStart { get; }
    TimeSpan WorkingHourEnd { get; }
    string AiDefaultTranslationLanguageCode { get; }
    Guid? DefaultNewEventCalendarId { get; }
    Guid? LastUsedTaskListId { get; }
    NewItemDestinationBehavior ContactCreationBehavior { get; }
    Guid? LastUsedContactAddressBookId { get; }
    Guid? SpecificContactAddressBookId { get; }

    /// <summary>
    /// Raised with the name of the preference that changed.
    /// </summary>
    event EventHandler<string> PreferenceChanged;
}
