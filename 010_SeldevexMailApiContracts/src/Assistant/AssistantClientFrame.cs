using System.Text.Json.Serialization;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// A message a client sends to an assistant session.
/// </summary>
public sealed record AssistantClientFrame(
	/// <summary>The kind of frame.</summary>
	string Type,
	AssistantReadRequest Request = null,
	string Text = null)
{
	/// <summary>
	/// Whether the client sends partial transcripts while the person is still speaking.
	/// </summary>
	public bool PartialTranscripts { get; init; }
}
