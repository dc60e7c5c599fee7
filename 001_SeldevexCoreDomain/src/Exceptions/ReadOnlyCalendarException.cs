/*
 * An exception with a fixed read-only calendar message and no inner exception.
 */
namespace Seldevex.Core.Domain.Exceptions;

public class ReadOnlyCalendarException : Exception
{
    public ReadOnlyCalendarException() : base("The calendar is read-only.")
    {
    }
}
