/*
 * A class for a telemetry context snapshot; it declares no members.
 */
namespace Seldevex.Core.Domain.Models.Telemetry;

public class SeldevexTelemetryContextSnapshot
{
}
