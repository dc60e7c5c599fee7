using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Keeps small secrets in the platform's secure store, keyed by scope and account.
/// </summary>
public interface ISecureItemStore
{
    byte[]? Read(string scope, string account);

    void Write(string scope, string account, byte[] bytes, SecureItemAccess access = SecureItemAccess.Default);

    bool TryAdd(string scope, string account, byte[] bytes);

    void Delete(string scope, string account);

    void DeleteScope(string scope);
}
