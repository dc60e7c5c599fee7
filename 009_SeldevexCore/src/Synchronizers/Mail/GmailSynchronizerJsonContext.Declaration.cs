using System.Text.Json.Serialization;

namespace Seldevex.Core.Synchronizers.Mail;

[JsonSerializable(typeof(Google.Apis.Gmail.v1.Data.Message))]
[JsonSerializable(typeof(Google.Apis.Gmail.v1.Data.Label))]
[JsonSerializable(typeof(Google.Apis.Gmail.v1.Data.Draft))]
[JsonSerializable(typeof(Google.Apis.Calendar.v3.Data.Event))]
public partial class GmailSynchronizerJsonContext : JsonSerializerContext;
