/*
 * Stages of resolving an account route, from checking the domain host to looking for Exchange.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public enum AccountRouteResolveStage
{
    CheckingDomainHost,
    AskingMicrosoft,
    FindingServers,
    CheckingSignIn,
    LookingForSignInPage,
    LookingForExchange
}
