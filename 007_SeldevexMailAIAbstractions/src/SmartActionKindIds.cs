/*
 * Maps each SmartActionKind value to a fixed camelCase string id, for example
 * SmartActionKind.PaymentDue to "paymentDue". Any value outside the ten listed kinds, such as an
 * undefined cast integer, throws ArgumentOutOfRangeException.
 */
using System;

namespace Seldevex.Mail.AI.Abstractions;

public static class SmartActionKindIds
{
    public const string OneTimeCode = "oneTimeCode";
    public const string CalendarEvent = "calendarEvent";
    public const string Shipment = "shipment";
    public const string PaymentDue = "paymentDue";
    public const string Booking = "booking";
    public const string Order = "order";
    public const string Task = "task";
    public const string SuggestedReply = "suggestedReply";
    public const string FollowUp = "followUp";
    public const string SecurityNotice = "securityNotice";

    /// <summary>
    /// A new SmartActionKind member needs its own constant and switch arm here, or Get throws for
    /// it.
    /// </summary>
    public static string Get(SmartActionKind kind) => kind switch
    {
        SmartActionKind.OneTimeCode => OneTimeCode,
        SmartActionKind.CalendarEvent => CalendarEvent,
        SmartActionKind.Shipment => Shipment,
        SmartActionKind.PaymentDue => PaymentDue,
        SmartActionKind.Booking => Booking,
        SmartActionKind.Order => Order,
        SmartActionKind.Task => Task,
        SmartActionKind.SuggestedReply => SuggestedReply,
        SmartActionKind.FollowUp => FollowUp,
        SmartActionKind.SecurityNotice => SecurityNotice,
        _ => throw new ArgumentOutOfRangeException(nameof(kind))
    };
}
