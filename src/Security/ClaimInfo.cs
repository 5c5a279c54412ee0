namespace GardeTro.Library.Security;

/// <summary>
/// Plain transfer shape for one claim of a UserIdentity.
/// </summary>
public class ClaimInfo
{
    public string Type { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;
}
