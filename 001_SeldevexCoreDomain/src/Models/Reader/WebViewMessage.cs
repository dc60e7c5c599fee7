using System.Text.Json.Serialization;

namespace Seldevex.Core.Domain.Models.Reader
{
	/// <summary>
	/// JSON message exchanged with the web view; both fields use the lowercase names "type" and
	/// "value".
	/// </summary>
	public class WebViewMessage
	{
		[JsonPropertyName("type")]
		public string Type { get; set; }

		[JsonPropertyName("value")]
		public string Value { get; set; }
	}
}
