namespace Seldevex.Core.Synchronizers.Mail;
using global::System.Text.Json.Serialization;

[JsonSerializable(typeof(global::Microsoft.Graph.Me.Messages.Item.Move.MovePostRequestBody))]
public partial class OutlookSynchronizerJsonContext : JsonSerializerContext
{
}
