/*
 * Roles of a MailItemFolder; Other, value 0, is the default role.
 */
namespace Seldevex.Core.Domain.Enums;

public enum SpecialFolderType
{
    Other,
    Inbox,
    Draft,
    Sent,
    Deleted,
    Junk,
    Spam,
    Archive,
    Starred,
    Important,
    Flagged,
    Scheduled,
    Snoozed,
    Chat,
    Personal,
    Promotions,
    Updates,
    AllMail,
    Category,
    More,
}
