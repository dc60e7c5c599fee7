namespace Seldevex.Core.Domain.Models.Connectivity;

public class DavAuthenticationProfile
{
    /// <summary>
    /// The bearer token a DAV request carries when the profile is set.
    /// </summary>
    public string AccessToken { get; set; }
}
