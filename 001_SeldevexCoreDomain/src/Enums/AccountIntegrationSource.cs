/*
 * The calendar or task source of an account; Local is the default value.
 */
namespace Seldevex.Core.Domain.Enums;

public enum AccountIntegrationSource
{
    Local,
    Native,
    ProtocolBased,
}
