using System.Text.Json;
using System.Text.Json.Serialization;
namespace Seldevex.Mail.Api.Contracts.Assistant {
public sealed partial class AssistantJsonContext : JsonSerializerContext {}
}
