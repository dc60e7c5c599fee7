using Seldevex.Core.Domain.Models.Telemetry;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Provides the current telemetry context as one SeldevexTelemetryContextSnapshot value.
/// </summary>
public interface ISeldevexTelemetryContextProvider
{
    SeldevexTelemetryContextSnapshot GetCurrent();
}
