// Small working replacement of the CSLA .NET members this library calls (the real package is not served here).
using System.Linq.Expressions;

namespace Csla.Core;

public interface IMemberInfo
{
    string Name { get; }
}

public interface IPropertyInfo : IMemberInfo { }

public class ChildChangedEventArgs(object childObject) : EventArgs
{
    public object ChildObject { get; } = childObject;
}

public class SavedEventArgs(object newObject) : EventArgs
{
    public object NewObject { get; } = newObject;
}

/// <summary>What the data portal needs from any object it creates.</summary>
internal interface IPortalTarget
{
    ApplicationContext? Context { get; set; }
    void Complete(DataPortalEventArgs e);
}

/// <summary>Editable objects and lists: state, parent links and child saving.</summary>
internal interface IEditable : IPortalTarget
{
    bool IsNew { get; }
    bool IsDeleted { get; }
    bool IsDirty { get; }
    bool IsValid { get; }
    bool IsChild { get; }
    object? Parent { get; set; }
    void MarkChild();
    void SetState(bool isNew, bool dirty);
    void ChildChanged(ChildChangedEventArgs e);
    void UpdateChild(ApplicationContext ctx, object?[]? args);
    void OnSaved(object result);
}

internal sealed class Scope(Action end) : IDisposable
{
    public void Dispose() => end();
}

/// <summary>Holds an object's property values by name.</summary>
public class FieldDataManager
{
    readonly ObjectBase _owner;
    readonly Dictionary<string, object?> _values = new();

    internal FieldDataManager(ObjectBase owner) => _owner = owner;

    internal P Get<P>(string name) => _values.TryGetValue(name, out var v) && v is P p ? p : default!;

    internal void Set(string name, object? value)
    {
        _values[name] = value;
        if (value is IEditable child && _owner is IEditable)
        {
            child.Parent = _owner;
            child.Context ??= _owner.ApplicationContext;
        }
    }

    internal IEnumerable<IEditable> Children => _values.Values.OfType<IEditable>();

    /// <summary>Saves each child object or list, passing args to the child handlers.</summary>
    public void UpdateChildren(params object?[] args)
    {
        foreach (var child in Children.ToList())
            child.UpdateChild(_owner.ApplicationContext, args);
    }
}

/// <summary>Base of business objects and commands: property values and data portal hooks.</summary>
public abstract class ObjectBase : IPortalTarget
{
    internal readonly FieldDataManager Fields;

    protected ObjectBase() => Fields = new FieldDataManager(this);

    /// <summary>The scope's context, given by the data portal.</summary>
    protected internal ApplicationContext ApplicationContext { get; internal set; } = null!;

    ApplicationContext? IPortalTarget.Context { get => ApplicationContext; set => ApplicationContext = value!; }
    void IPortalTarget.Complete(DataPortalEventArgs e) => DataPortal_OnDataPortalInvokeComplete(e);

    protected virtual void DataPortal_OnDataPortalInvokeComplete(DataPortalEventArgs e) { }

    protected static PropertyInfo<P> RegisterProperty<P>(string name) => new(name);

    private protected static string NameOf(LambdaExpression property) =>
        ((MemberExpression)(property.Body is UnaryExpression u ? u.Operand : property.Body)).Member.Name;

    protected P GetProperty<P>(PropertyInfo<P> property) => Fields.Get<P>(property.Name);

    protected P ReadProperty<P>(PropertyInfo<P> property) => Fields.Get<P>(property.Name);

    /// <summary>Stores a value with no checks; it does not make the object dirty.</summary>
    protected void LoadProperty<P>(PropertyInfo<P> property, P value) => Fields.Set(property.Name, value);
}
