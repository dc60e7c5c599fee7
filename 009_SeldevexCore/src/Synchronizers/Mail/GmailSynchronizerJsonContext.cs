using System.Text.Json.Serialization;
using Google.Apis.Gmail.v1.Data;

namespace Seldevex.Core.Synchronizers.Mail
{
    [JsonSerializable(typeof(Message))]
    [JsonSerializable(typeof(Label))]
    [JsonSerializable(typeof(Draft))]
    [JsonSerializable(typeof(Google.Apis.Calendar.v3.Data.Event))]
    public partial class GmailSynchronizerJsonContext : JsonSerializerContext;
}
