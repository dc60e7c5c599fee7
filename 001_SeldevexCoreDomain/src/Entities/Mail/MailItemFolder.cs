using Seldevex.Core.Domain.Models.Folders;

namespace Seldevex.Core.Domain.Entities.Mail;

public class MailItemFolder : IMailItemFolder
{
}
