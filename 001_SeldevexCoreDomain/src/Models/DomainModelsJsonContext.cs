namespace Seldevex.Core.Domain.Models
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Seldevex.Core.Domain.Models.AutoDiscovery.AutoDiscoverySettings))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Seldevex.Core.Domain.Models.Personalization.CustomThemeMetadata))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Seldevex.Core.Domain.Models.Reader.WebViewMessage))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::Seldevex.Core.Domain.Models.Reader.ImageInfo>))]
    public partial class DomainModelsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
