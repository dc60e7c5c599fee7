/*
 * Reads mail accounts and their aliases by account id, including the single alias that the
 * contract names as primary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Services;

public interface IAccountService
{
    Task<List<MailAccount>> GetAccountsAsync();

    Task<MailAccount> GetAccountAsync(Guid accountId);

    Task<List<MailAccountAlias>> GetAccountAliasesAsync(Guid accountId);

    Task<MailAccountAlias> GetPrimaryAccountAliasAsync(Guid accountId);
}
