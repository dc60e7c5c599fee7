namespace Seldevex.Core.Domain.Models.PushRelay;

public sealed record PushRelayImapCredentials(
    string Host,
    int Port,
    string Security,
    string Username,
    string Password,
    string AuthMethod)
{
    /// <summary>
    /// Username, Password and AuthMethod are left out so credentials never reach logs.
    /// </summary>
    public override string ToString()
        => $"PushRelayImapCredentials {{ Host = {Host}, Port = {Port}, Security = {Security} }}";
}
