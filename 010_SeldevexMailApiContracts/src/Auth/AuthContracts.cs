/*
 * Request and response shapes for the authentication API, with length and presence limits declared
 * as DataAnnotations on each record property so that a framework running validation rejects
 * oversized or missing fields. Only the final record carries no validation attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace Seldevex.Mail.Api.Contracts.Auth;

/// <summary>
/// The property target puts the attributes on the generated properties rather than on the
/// constructor parameters, which is where property-based validation looks for them.
/// </summary>
public sealed record RegisterRequest(
    [property: Required, StringLength(320)] string Email,
    [property: Required, StringLength(256)] string Password,
    [property: StringLength(256)] string? DisplayName = null);

public sealed record LoginRequest(
    [property: Required, StringLength(320)] string Email,
    [property: Required, StringLength(256)] string Password);

public sealed record CompleteExternalAuthRequest(
    [property: Required, StringLength(512)] string Code,
    [property: StringLength(128)] string? CodeVerifier = null);

public sealed record RefreshRequest(
    [property: Required, StringLength(512)] string RefreshToken);

public sealed record LogoutRequest(
    [property: Required, StringLength(512)] string RefreshToken);

public sealed record ForgotPasswordRequest(
    [property: Required, StringLength(320)] string Email);

public sealed record ResetPasswordRequest(
    [property: Required, StringLength(320)] string Email,
    [property: Required, StringLength(2048)] string ResetToken,
    [property: Required, StringLength(256)] string NewPassword);

public sealed record ResendEmailConfirmationRequest(
    [property: Required, StringLength(1024)] string Ticket);

/// <summary>
/// The resend time is always present, while the ticket and the last-sent time may be null.
/// </summary>
public sealed record EmailConfirmationRequiredDetailsDto(
    string ResendConfirmationEndpoint,
    string? ResendConfirmationTicket,
    DateTimeOffset? LatestConfirmationEmailSentUtc,
    DateTimeOffset ResendAvailableAtUtc);
