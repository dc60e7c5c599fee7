using System;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Pairs the server-issued nonce with the signed assertion for it.
/// </summary>
public sealed record RelayDeviceAssertion(string Nonce, string Assertion)
{
    /// <summary>
    /// Hides both the nonce and the assertion so the generated ToString cannot leak them into logs.
    /// </summary>
    public override string ToString() => "RelayDeviceAssertion { }";
}

public sealed record RelayDeviceChallengeRequest(string Platform);

/// <summary>
/// Nonce issued by the relay together with its expiry, which the register request must precede.
/// </summary>
public sealed record RelayDeviceChallengeDto(string Nonce, DateTimeOffset ExpiresUtc);

/// <summary>
/// Only the fields relevant to Kind are expected to be set; the others stay null.
/// </summary>
public sealed record RelayDeviceAttestationRequest(
    string Kind,
    string? KeyId = null,
    string? AttestationObject = null,
    string? Token = null,
    string? PublicKey = null,
    string? Signature = null)
{
    /// <summary>
    /// Shows only Kind so keys, tokens and signatures stay out of log output.
    /// </summary>
    public override string ToString() => $"RelayDeviceAttestationRequest {{ Kind = {Kind} }}";
}

public sealed record RegisterRelayDeviceRequest(
    string Platform,
    string Nonce,
    RelayDeviceAttestationRequest Attestation);
