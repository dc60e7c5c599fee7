namespace Seldevex.Core.Integration.Processors;

public interface ICalDavChangeProcessor
{
}
