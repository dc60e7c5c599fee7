using System.Text.RegularExpressions;
using Seldevex.Services.Extensions;

namespace Seldevex.Core.Services;

/// <summary>
/// Finds a one-time sign-in or verification code in mail text: a 4 to 8 character token with at least one digit,
/// standing next to a word such as "code", "verification", "passcode", "OTP" or "PIN".
/// </summary>
public static class VerificationCodeExtractor
{
    private const string Keyword = @"(?:verification|security|confirmation|login|sign[- ]?in|one[- ]time|access|auth(?:entication)?)?\s*(?:code|passcode|password|otp|pin|token)";
    private const string Token = @"(?<code>(?=[A-Z0-9-]*\d)[A-Z0-9]{2,4}-?[A-Z0-9]{2,4})";

    // "Your code is 123456", "Code: 4821", "verification code 12-34-56" (the code follows the word) ...
    private static readonly Regex After = new(Keyword + @"\W{0,3}(?:is|was|lautet|:)?\W{0,3}" + Token + @"\b",
                                              RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

    // ... or "123456 is your (Contoso) verification code" (the code comes first).
    private static readonly Regex Before = new(@"\b" + Token + @"\s+(?:is\s+)?(?:your\s+)?(?:[\w-]+\s+){0,2}?" + Keyword,
                                               RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

    /// <summary>
    /// The code, or null when the text holds none.
    /// </summary>
    public static string TryExtract(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        var match = After.Match(text);
        if (!match.Success)
            match = Before.Match(text);

        return match.Success ? match.Groups["code"].Value : null;
    }

    /// <summary>
    /// The readable text of an HTML body, so a code split by markup reads as one.
    /// </summary>
    public static string ToPlainText(string html)
        => string.IsNullOrWhiteSpace(html) ? null : html.GetPreviewText();
}
