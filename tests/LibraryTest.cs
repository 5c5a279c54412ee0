using System.Security.Claims;
using Csla;
using GardeTro.DalPg;
using GardeTro.Library.Security;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GardeTro.Tests;

/// <summary>
/// Wires the library as a caller does, against the database that GARDETRO_DB names; each test
/// gets its own scope.
/// </summary>
public abstract class LibraryTest : IDisposable
{
    static readonly ServiceProvider Provider = Build();

    static ServiceProvider Build()
    {
        var services = new ServiceCollection();
        services.AddCsla();
        services.AddGardeTroPostgres(Environment.GetEnvironmentVariable("GARDETRO_DB")
            ?? "Host=localhost;Database=gardetro;Username=gardetro;Password=gardetro");
        services.AddTransient<SessionManager>();
        return services.BuildServiceProvider();
    }

    readonly IServiceScope _scope = Provider.CreateScope();

    protected T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    protected IDataPortal<T> Portal<T>() => Get<IDataPortal<T>>();

    protected IChildDataPortal<T> ChildPortal<T>() => Get<IChildDataPortal<T>>();

    protected ApplicationContext Context => Get<ApplicationContext>();

    protected static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Signs the seeded administrator in through PTPrincipal, as a caller does.
    /// </summary>
    protected async Task SignInAdminAsync()
    {
        await PTPrincipal.LoginAsync("admin", "Admin#2026", Portal<Credentials>(), Portal<CredentialValidator>(), Context);
        Assert.True(Context.User.IsInRole(Roles.Administrator));
    }

    /// <summary>
    /// A signed-in user that holds only the given roles.
    /// </summary>
    protected void SignInAs(params string[] roles) =>
        Context.User = new ClaimsPrincipal(new ClaimsIdentity(
            roles.Select(r => new Claim(ClaimTypes.Role, r)).Append(new Claim(ClaimTypes.Name, "clerk")), "test"));

    public void Dispose() => _scope.Dispose();
}
