namespace GardeTro.Library.Security;

/// <summary>
/// Role constants and utility methods.
/// </summary>
public static class Roles
{
    /// <summary>
    /// SUPPORT ROLE
    /// </summary>
    public static readonly string Support = "SUPPORT";
    public static readonly string Administrator = "ADMINISTRATOR";

    /// <summary>
    /// The constant's name and its string value differ; role checks compare against the value.
    /// </summary>
    public static readonly string CALLARELSystemUsers = "SCSSYSTEMUSERS";

    public static readonly string Clerk = "Clerk1";


}
