namespace Seldevex.Core.Interfaces;

public interface ISmtpTransport
{
}
