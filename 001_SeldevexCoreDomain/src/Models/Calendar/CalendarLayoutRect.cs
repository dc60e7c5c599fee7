/*
 * A value-equal rectangle of position X, Y and width and height, in doubles.
 */
namespace Seldevex.Core.Domain.Models.Calendar;

public readonly record struct CalendarLayoutRect(double X, double Y, double Width, double Height);
