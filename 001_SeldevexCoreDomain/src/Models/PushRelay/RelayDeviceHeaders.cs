/*
 * HTTP header names for the relay device id, credential, assertion and nonce, all prefixed
 * X-Relay-Device.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class RelayDeviceHeaders
{
    public const string Device = "X-Relay-Device";
    public const string Credential = "X-Relay-Device-Credential";
    public const string Assertion = "X-Relay-Device-Assertion";
    public const string Nonce = "X-Relay-Device-Nonce";
}
