/*
 * Checks how the push token provider keeps its token and failure, and how notification user info
 * becomes a string map.
 */
using Foundation;
using Seldevex.Platform.Apple.PushRelay;

namespace Seldevex.Platform.Apple.Tests;

public class ApplePushTests
{
    [Fact]
    public void SetToken_KeepsLowercaseHex_RaisesTokenChangedOnlyOnChange_AndClearsFailure()
    {
        var provider = new ApplePushTokenProvider();
        var changes = 0;
        provider.TokenChanged += (_, _) => changes++;

        provider.SetFailure("  ");
        // A blank failure text is recorded as unknown.
        Assert.Equal("unknown", provider.LastFailure);

        // The token is stored as lowercase hex, so AB 01 FF becomes ab01ff. Repeating it raises no
        // event, and empty data leaves the token unchanged, so changes stays 1.
        provider.SetToken(NSData.FromArray([0xAB, 0x01, 0xFF]));
        provider.SetToken(NSData.FromArray([0xAB, 0x01, 0xFF]));
        provider.SetToken(NSData.FromArray([]));

        Assert.Equal("ab01ff", provider.CurrentToken);
        Assert.Null(provider.LastFailure);
        Assert.Equal(1, changes);

        // A failure does not clear the current token.
        provider.SetFailure("no network");
        Assert.Equal("no network", provider.LastFailure);
        Assert.Equal("ab01ff", provider.CurrentToken);
    }

    [Fact]
    public void ToPayload_KeepsStringPairs_DropsApsAndOtherValues()
    {
        var userInfo = NSDictionary.FromObjectsAndKeys(
            [new NSString("{alert}"), new NSString("m-1"), NSData.FromArray([1]), new NSString("acc")],
            [new NSString("aps"), new NSString("messageId"), new NSString("blob"), new NSString("account")]);

        // The aps entry is dropped although its value is a string, and the data value under blob
        // is dropped.
        var payload = ApplePushPayload.ToPayload(userInfo);

        Assert.Equal(new Dictionary<string, string> { ["messageId"] = "m-1", ["account"] = "acc" }, payload);
        // Null user info gives an empty map.
        Assert.Empty(ApplePushPayload.ToPayload(null));
    }
}
