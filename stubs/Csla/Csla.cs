// Small working replacement of the CSLA .NET members this library calls (the real package is not served here).
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.Extensions.DependencyInjection;

namespace Csla;

[AttributeUsage(AttributeTargets.Method)] public sealed class CreateAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public sealed class FetchAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public sealed class InsertAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public sealed class UpdateAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public sealed class DeleteSelfAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public sealed class DeleteAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public sealed class ExecuteAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public sealed class CreateChildAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public sealed class FetchChildAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public sealed class InsertChildAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public sealed class UpdateChildAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Method)] public sealed class DeleteSelfChildAttribute : Attribute { }
/// <summary>Accepted for compatibility; everything runs in process.</summary>
[AttributeUsage(AttributeTargets.Method)] public sealed class RunLocalAttribute : Attribute { }
/// <summary>Marks a static method that adds a type's object authorization rules.</summary>
[AttributeUsage(AttributeTargets.Method)] public sealed class ObjectAuthorizationRulesAttribute : Attribute { }
/// <summary>The parameter comes from the scope's service provider.</summary>
[AttributeUsage(AttributeTargets.Parameter)] public sealed class InjectAttribute : Attribute { }

public enum TransactionalTypes { TransactionScope, Manual }

/// <summary>Runs the handler inside a TransactionScope when Type is TransactionScope.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class TransactionalAttribute(TransactionalTypes type) : Attribute
{
    public TransactionalTypes TransactionType { get; } = type;
}

public enum DataPortalOperations { Create, Fetch, Update, Delete, Execute }

public class DataPortalEventArgs(DataPortalOperations operation) : EventArgs
{
    public DataPortalOperations Operation { get; } = operation;
}

/// <summary>Names a registered property; values are kept by name.</summary>
public class PropertyInfo<T>(string name) : Core.IPropertyInfo
{
    public string Name { get; } = name;
}

/// <summary>Per-scope context: the user, the client context and where code runs.</summary>
public class ApplicationContext(IServiceProvider services)
{
    public enum ExecutionLocations { Client, Server }

    internal IServiceProvider Services { get; } = services;
    internal int ServerDepth;

    public IPrincipal User { get; set; } = new ClaimsPrincipal(new ClaimsIdentity());
    public Dictionary<string, object> ClientContext { get; } = new();
    /// <summary>Server while a data portal handler runs, Client otherwise.</summary>
    public ExecutionLocations ExecutionLocation =>
        ServerDepth > 0 ? ExecutionLocations.Server : ExecutionLocations.Client;
}

public static class CslaServiceCollectionExtensions
{
    /// <summary>Registers the scoped ApplicationContext and the data portals.</summary>
    public static IServiceCollection AddCsla(this IServiceCollection services)
    {
        services.AddScoped(sp => new ApplicationContext(sp));
        services.AddTransient(typeof(IDataPortal<>), typeof(DataPortal<>));
        services.AddTransient(typeof(IChildDataPortal<>), typeof(ChildDataPortal<>));
        return services;
    }
}
