// Small working replacement of the CSLA .NET members this library calls (the real package is not served here).
using System.Collections;
using System.Reflection;
using System.Transactions;
using Csla.Core;
using Csla.Reflection;
using Csla.Rules;
using Csla.Security;
using static Csla.Rules.AuthorizationActions;

namespace Csla;

public interface IDataPortal<T>
{
    T Create(params object?[] criteria);
    Task<T> CreateAsync(params object?[] criteria);
    T Fetch(params object?[] criteria);
    Task<T> FetchAsync(params object?[] criteria);
    void Delete(params object?[] criteria);
    Task DeleteAsync(params object?[] criteria);
    T Update(T obj);
    Task<T> UpdateAsync(T obj);
    T Execute(T obj);
    Task<T> ExecuteAsync(T obj);
}

public interface IChildDataPortal<T>
{
    T CreateChild(params object?[] criteria);
    T FetchChild(params object?[] criteria);
}

/// <summary>Runs root operations in process, in the scope of its ApplicationContext.</summary>
public class DataPortal<T>(ApplicationContext applicationContext) : IDataPortal<T>
{
    T Run(DataPortalOperations op, object? obj, object?[] criteria) =>
        (T)Portal.Root(applicationContext, typeof(T), obj, op, criteria);

    public T Create(params object?[] criteria) => Run(DataPortalOperations.Create, null, criteria);
    public Task<T> CreateAsync(params object?[] criteria) => Portal.Async(() => Create(criteria));
    public T Fetch(params object?[] criteria) => Run(DataPortalOperations.Fetch, null, criteria);
    public Task<T> FetchAsync(params object?[] criteria) => Portal.Async(() => Fetch(criteria));
    public void Delete(params object?[] criteria) => Run(DataPortalOperations.Delete, null, criteria);
    public Task DeleteAsync(params object?[] criteria) => Portal.Async(() => Run(DataPortalOperations.Delete, null, criteria));
    /// <summary>
    /// Update works on the object passed in and returns that same instance, whereas CSLA by default
    /// clones the object before a local update and returns the copy.
    /// </summary>
    public T Update(T obj) => Run(DataPortalOperations.Update, obj, []);
    public Task<T> UpdateAsync(T obj) => Portal.Async(() => Update(obj));
    public T Execute(T obj) => Run(DataPortalOperations.Execute, obj, []);
    public Task<T> ExecuteAsync(T obj) => Portal.Async(() => Execute(obj));
}

/// <summary>Creates and fetches child objects.</summary>
public class ChildDataPortal<T>(ApplicationContext applicationContext) : IChildDataPortal<T>
{
    public T CreateChild(params object?[] criteria) => (T)Portal.Child(applicationContext, typeof(T), true, criteria);
    public T FetchChild(params object?[] criteria) => (T)Portal.Child(applicationContext, typeof(T), false, criteria);
}

/// <summary>The in-process data portal: authorization, handler calls and object state.</summary>
internal static class Portal
{
    /// <summary>
    /// Runs the operation to the end on the calling thread and returns an already completed or
    /// faulted task, unlike CSLA, whose async data portal awaits async data portal methods.
    /// </summary>
    internal static Task<R> Async<R>(Func<R> run)
    {
        try { return Task.FromResult(run()); }
        catch (Exception e) { return Task.FromException<R>(e); }
    }

    static void Check(ApplicationContext ctx, AuthorizationActions action, Type type)
    {
        if (!BusinessRules.HasPermission(ctx, action, type))
            throw new SecurityException($"User not authorized to {action} for type {type.Name}");
    }

    static AuthorizationActions SaveAction(IEditable? e) =>
        e?.IsDeleted == true ? DeleteObject : e?.IsNew == true ? CreateObject : EditObject;

    static object? Call(ApplicationContext ctx, object target, Type attribute, object?[]? args)
    {
        args ??= [null];
        var type = target.GetType();
        var m = MethodCaller.Find(type, attribute, args) ?? throw new InvalidOperationException(
            $"{type.Name} has no [{attribute.Name[..^9]}] method for criteria ({string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"))})");
        ctx.ServerDepth++;
        try
        {
            using var tx = m.GetCustomAttribute<TransactionalAttribute>()?.TransactionType == TransactionalTypes.TransactionScope
                ? new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted },
                    TransactionScopeAsyncFlowOption.Enabled)
                : null;
            var result = MethodCaller.Invoke(target, m, args, ctx.Services);
            tx?.Complete();
            return result;
        }
        finally { ctx.ServerDepth--; }
    }

    static object New(ApplicationContext ctx, Type type)
    {
        var obj = Activator.CreateInstance(type, nonPublic: true)!;
        if (obj is IPortalTarget t) t.Context = ctx;
        return obj;
    }

    internal static object Root(ApplicationContext ctx, Type type, object? obj, DataPortalOperations op, object?[]? args)
    {
        Check(ctx, op switch
        {
            DataPortalOperations.Create => CreateObject,
            DataPortalOperations.Fetch => GetObject,
            DataPortalOperations.Delete => DeleteObject,
            _ => SaveAction(obj as IEditable),
        }, type);
        obj ??= New(ctx, type);
        if (obj is IPortalTarget t) t.Context = ctx;
        var e = obj as IEditable;
        var result = obj;
        ctx.ServerDepth++;
        try
        {
            switch (op)
            {
                case DataPortalOperations.Create:
                    Call(ctx, obj, typeof(CreateAttribute), args);
                    e?.SetState(true, true);
                    break;
                case DataPortalOperations.Fetch:
                    Call(ctx, obj, typeof(FetchAttribute), args);
                    e?.SetState(false, false);
                    break;
                case DataPortalOperations.Delete:
                    Call(ctx, obj, typeof(DeleteAttribute), args);
                    e?.SetState(true, true);
                    break;
                case DataPortalOperations.Execute:
                    if (Call(ctx, obj, typeof(ExecuteAttribute), []) is { } r && type.IsInstanceOfType(r)) result = r;
                    break;
                default:
                    if (e?.IsDeleted == true)
                    {
                        var wasNew = e.IsNew;
                        if (!wasNew) Call(ctx, obj, typeof(DeleteSelfAttribute), []);
                        e.SetState(true, !wasNew);
                    }
                    else
                    {
                        Call(ctx, obj, e?.IsNew == true ? typeof(InsertAttribute) : typeof(UpdateAttribute), []);
                        e?.SetState(false, false);
                    }
                    break;
            }
            (obj as IPortalTarget)?.Complete(new DataPortalEventArgs(op));
            return result;
        }
        finally { ctx.ServerDepth--; }
    }

    internal static object Child(ApplicationContext ctx, Type type, bool create, object?[]? args)
    {
        Check(ctx, create ? CreateObject : GetObject, type);
        var obj = New(ctx, type);
        var e = obj as IEditable;
        e?.MarkChild();
        var attribute = create ? typeof(CreateChildAttribute) : typeof(FetchChildAttribute);
        if (!(create && obj is IList && !MethodCaller.Has(type, attribute)))
            Call(ctx, obj, attribute, args);
        e?.SetState(create, create);
        return obj;
    }

    /// <summary>Inserts, updates or deletes one dirty child through its child handler.</summary>
    internal static void UpdateChild(ApplicationContext ctx, Core.BusinessBase child, object?[]? args)
    {
        IEditable e = child;
        if (!e.IsDirty || e.IsNew && e.IsDeleted) return;
        Check(ctx, SaveAction(e), child.GetType());
        ((IPortalTarget)child).Context ??= ctx;
        if (e.IsDeleted)
        {
            Call(ctx, child, typeof(DeleteSelfChildAttribute), args);
            e.SetState(true, true);
        }
        else
        {
            Call(ctx, child, e.IsNew ? typeof(InsertChildAttribute) : typeof(UpdateChildAttribute), args);
            e.SetState(false, false);
        }
    }

    /// <summary>Save of a root: authorization, then validity, then Insert, Update or DeleteSelf.</summary>
    internal static object Save(IEditable e)
    {
        var type = e.GetType();
        if (e.IsChild) throw new InvalidOperationException($"{type.Name} is a child and is saved through its parent");
        var ctx = e.Context ?? throw new InvalidOperationException($"{type.Name} has no ApplicationContext; get it from the data portal");
        Check(ctx, SaveAction(e), type);
        if (!e.IsValid && !e.IsDeleted) throw new ValidationException($"{type.Name} is not valid and can not be saved");
        var result = e.IsDirty ? Root(ctx, type, e, DataPortalOperations.Update, []) : e;
        e.OnSaved(result);
        return result;
    }
}
