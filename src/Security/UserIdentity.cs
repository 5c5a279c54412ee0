/*
 * Plain data holder for a user's name, authentication type, authenticated flag and claims.
 */
namespace GardeTro.Library.Security;

public class UserIdentity
{
    public string? Name { get; set; }


    public string AuthenticationType { get; set; }

    public bool IsAuthenticated { get; set; }

    public List<ClaimInfo> Claims { get; set; } = new();
}
