/*
 * Checks the JSON shared with the relay extension and the naming of shared picture files.
 */
using System.Text.Json;
using Seldevex.Platform.Apple.PushRelay;

namespace Seldevex.Platform.Apple.Tests;

public class RelayExtensionChannelTests
{
    [Fact]
    public void SharedData_IsCamelCaseWithoutNulls_AndPictureNamesIgnoreCaseAndSpaces()
    {
        var json = JsonSerializer.Serialize(
            new RelayExtensionAccount { Provider = RelayExtensionShared.ProviderImap, Address = "ada@example.org" },
            RelayExtensionJsonContext.Default.RelayExtensionAccount);

        // Names are camel case, and unset members are omitted.
        Assert.Equal("""{"provider":"imap","address":"ada@example.org"}""", json);
        var marker = JsonSerializer.Deserialize("""{"updatedUtc":"2026-01-02T03:04:05+00:00","ids":["b","a"]}""",
            RelayExtensionJsonContext.Default.RelayNotifiedMarker)!;
        // Ids keep their order.
        Assert.Equal(["b", "a"], marker.Ids);

        // Surrounding spaces and letter case do not change the name, which is 64 lowercase hex
        // digits followed by .img.
        var name = RelayExtensionShared.SharedPictureFileName(" Ada@Example.org ");
        Assert.Equal(RelayExtensionShared.SharedPictureFileName("ada@example.org"), name);
        Assert.Matches("^[0-9a-f]{64}\\.img$", name);
    }
}
