/*
 * Looks up mail categories, lists the category names of one mail, and assigns or removes a
 * category across many mails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Mail;

namespace Seldevex.Core.Services;

public interface IMailCategoryService
{
    Task<MailCategory> GetCategoryAsync(Guid categoryId);

    Task<List<string>> GetCategoryNamesForMailAsync(Guid uniqueId);

    Task AssignCategoryAsync(Guid categoryId, IEnumerable<Guid> uniqueIds);

    Task UnassignCategoryAsync(Guid categoryId, IEnumerable<Guid> uniqueIds);
}
