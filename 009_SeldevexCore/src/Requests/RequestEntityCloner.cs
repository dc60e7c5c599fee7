using System.Linq;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Requests;

/// <summary>
/// Copies the entities a request carries, so the "before" and "after" states of a change are separate objects.
/// Collections are copied too (the items of a task's steps, a contact's addresses, numbers and categories).
/// </summary>
public static class RequestEntityCloner
{
    public static AccountTask Task(AccountTask task)
    {
        if (task is null)
            return null;

        var copy = (AccountTask)task.MemberwiseCloneOf();
        copy.Steps = task.Steps?.Select(TaskStep).ToList();
        return copy;
    }

    public static AccountTaskStep TaskStep(AccountTaskStep step)
        => step is null ? null : (AccountTaskStep)step.MemberwiseCloneOf();

    public static AccountTaskList TaskList(AccountTaskList list)
        => list is null ? null : (AccountTaskList)list.MemberwiseCloneOf();

    public static AccountContact Contact(AccountContact contact)
    {
        if (contact is null)
            return null;

        var copy = (AccountContact)contact.MemberwiseCloneOf();
        copy.EmailAddresses = contact.EmailAddresses?.Select(address => (ContactEmailAddress)address.MemberwiseCloneOf()).ToList();
        copy.PhoneNumbers = contact.PhoneNumbers?.Select(number => (ContactPhoneNumber)number.MemberwiseCloneOf()).ToList();
        copy.CategoryIds = contact.CategoryIds?.ToList();
        copy.Categories = contact.Categories?.ToList();
        return copy;
    }

    private static readonly System.Reflection.MethodInfo CloneMethod =
        typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;

    private static object MemberwiseCloneOf(this object value) => CloneMethod.Invoke(value, null)!;
}
