/*
 * Tests the MimeKit helpers that turn inline data-URI images in an HTML body into linked
 * content-id parts, and that map image subtypes to file extensions.
 */
using MimeKit;
using Seldevex.Core.Extensions;
using Xunit;

namespace Seldevex.Core.Tests;

public class MimeExtensionsTests
{
    private const string Png = "iVBORw0KGgo=";

    [Fact]
    public void Data_images_become_linked_cid_parts_shared_by_repeats()
    {
        // The two identical PNG data URIs share one part, so two cid references point at one
        // ContentId. The text/plain data URI and the https link stay unchanged. The alt text names
        // the first image, with an extension taken from its subtype, while the unnamed JPEG gets
        // image001.jpg.
        var builder = new BodyBuilder().SetHtmlBody(
            $"<p>Hi&nbsp;there</p><img alt=\"Photo.PNG\" src=\"data:image/png;base64,{Png}\"><img src=\"data:image/png;base64,{Png}\">" +
            "<img src=\"data:image/jpeg;base64,/9j/\"><img src=\"data:text/plain;base64,aGk=\"><img src=\"https://example.com/a.png\">");

        Assert.Equal(2, builder.LinkedResources.Count);
        var photo = (MimePart)builder.LinkedResources[0];
        var jpeg = (MimePart)builder.LinkedResources[1];
        Assert.Equal("Photo.png", photo.FileName);
        Assert.Equal("image001.jpg", jpeg.FileName);
        Assert.Equal(2, builder.HtmlBody.Split("cid:" + photo.ContentId).Length - 1);
        Assert.Contains("cid:" + jpeg.ContentId, builder.HtmlBody);
        Assert.Contains("data:text/plain;base64,aGk=", builder.HtmlBody);
        Assert.Contains("https://example.com/a.png", builder.HtmlBody);
        Assert.Equal("Hi there", builder.TextBody.Trim());
    }

    [Theory]
    [InlineData("jpeg", "jpg")]
    [InlineData("SVG+XML", "svg")]
    [InlineData("vnd.microsoft.icon", "ico")]
    [InlineData("webp", "webp")]
    [InlineData("", "bin")]
    public void Image_subtypes_map_to_file_extensions(string subtype, string extension)
        => Assert.Equal(extension, MimeExtensions.GetImageFileExtension(subtype));
}
