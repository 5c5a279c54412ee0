// Small working replacement of the CSLA .NET members this library calls (the real package is not served here).
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Csla.Rules;
using Csla.Security;

namespace Csla.Core;

/// <summary>Editable business object: dirty, new, deleted and child state, rules and authorization.</summary>
public abstract class BusinessBase : ObjectBase, IEditable, INotifyPropertyChanged
{
    bool _new = true, _dirty, _deleted;
    int _bypass;
    BusinessRules? _rules;

    public bool IsNew => _new;
    public bool IsDeleted => _deleted;
    public bool IsChild { get; private set; }
    public object? Parent { get; private set; }
    /// <summary>This object or any child object or list has changes.</summary>
    public bool IsDirty => _dirty || Fields.Children.Any(c => c.IsDirty);
    /// <summary>No broken rule here nor in any child object or list.</summary>
    public bool IsValid => BusinessRules.Broken.Count == 0 && Fields.Children.All(c => c.IsValid);
    public BrokenRulesCollection BrokenRulesCollection => BusinessRules.Broken;

    public event EventHandler<SavedEventArgs>? Saved;
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>This object's rules; AddBusinessRules runs the first time they are needed.</summary>
    protected BusinessRules BusinessRules
    {
        get
        {
            if (_rules == null)
            {
                _rules = new BusinessRules(this);
                AddBusinessRules();
            }
            return _rules;
        }
    }

    protected FieldDataManager FieldManager => Fields;

    /// <summary>While open, SetProperty just stores values: no authorization, rules or dirty marking.</summary>
    protected IDisposable BypassPropertyChecks
    {
        get
        {
            _bypass++;
            return new Scope(() => _bypass--);
        }
    }

    protected void MarkAsChild() => IsChild = true;

    /// <summary>Marks a root object for deletion on its next save.</summary>
    public void Delete()
    {
        if (IsChild) throw new NotSupportedException("A child object is deleted by removing it from its parent");
        _deleted = _dirty = true;
    }

    internal void DeleteChild() => _deleted = _dirty = true;

    /// <summary>Base adds a rule for each CLR property marked [Required].</summary>
    protected virtual void AddBusinessRules()
    {
        foreach (var p in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (p.GetCustomAttribute<RequiredAttribute>() is { } required)
                BusinessRules.AddRule(new RequiredRule(p.Name, required));
    }

    protected void SetProperty<P>(PropertyInfo<P> property, P value)
    {
        if (_bypass > 0)
        {
            LoadProperty(property, value);
            return;
        }
        if (!BusinessRules.CanWrite(property))
            throw new SecurityException($"User not authorized to write property {property.Name} of {GetType().Name}");
        if (Equals(Fields.Get<object>(property.Name), value)) return;
        LoadProperty(property, value);
        _dirty = true;
        BusinessRules.CheckRules(property);
        OnPropertyChanged(property);
        (Parent as IEditable)?.ChildChanged(new ChildChangedEventArgs(this));
    }

    protected virtual void OnPropertyChanged(IPropertyInfo property) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property.Name));

    /// <summary>A child object or list changed; the base passes it on to this object's parent.</summary>
    protected virtual void OnChildChanged(ChildChangedEventArgs e) => (Parent as IEditable)?.ChildChanged(e);

    object? IEditable.Parent { get => Parent; set => Parent = value; }
    void IEditable.MarkChild() => IsChild = true;
    void IEditable.SetState(bool isNew, bool dirty) => (_new, _dirty, _deleted) = (isNew, dirty, false);
    void IEditable.ChildChanged(ChildChangedEventArgs e) => OnChildChanged(e);
    void IEditable.UpdateChild(ApplicationContext ctx, object?[]? args) => Portal.UpdateChild(ctx, this, args);
    void IEditable.OnSaved(object result) => Saved?.Invoke(this, new SavedEventArgs(result));
}
