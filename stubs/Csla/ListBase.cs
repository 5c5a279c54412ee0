// Small working replacement of the CSLA .NET members this library calls (the real package is not served here).
using System.Collections.ObjectModel;

namespace Csla.Core;

/// <summary>Base of the lists: data portal hooks, LoadListMode and, unless editable, read-only.</summary>
public abstract class ListBase<C> : Collection<C>, IPortalTarget
{
    /// <summary>The scope's context, given by the data portal.</summary>
    protected internal ApplicationContext ApplicationContext { get; internal set; } = null!;

    ApplicationContext? IPortalTarget.Context { get => ApplicationContext; set => ApplicationContext = value!; }
    void IPortalTarget.Complete(DataPortalEventArgs e) => DataPortal_OnDataPortalInvokeComplete(e);

    /// <summary>
    /// In this stub a subclass cannot change this flag, unlike CSLA, whose read-only list exposes
    /// an IsReadOnly property that a subclass can set to false while it adds items.
    /// </summary>
    internal virtual bool ReadOnly => true;
    internal bool Loading { get; private set; }

    /// <summary>While open, a read-only list takes items and an editable one raises no ChildChanged.</summary>
    protected IDisposable LoadListMode
    {
        get
        {
            var old = Loading;
            Loading = true;
            return new Scope(() => Loading = old);
        }
    }

    protected virtual void DataPortal_OnDataPortalInvokeComplete(DataPortalEventArgs e) { }
    protected virtual void OnDeserialized() { }

    void Guard()
    {
        if (ReadOnly && !Loading) throw new NotSupportedException($"{GetType().Name} is read-only");
    }

    protected override void InsertItem(int index, C item) { Guard(); base.InsertItem(index, item); }
    protected override void SetItem(int index, C item) { Guard(); base.SetItem(index, item); }
    protected override void RemoveItem(int index) { Guard(); base.RemoveItem(index); }
    protected override void ClearItems() { Guard(); base.ClearItems(); }
}

/// <summary>Editable list of child objects; removed old items are deleted on the next save.</summary>
public abstract class EditableListBase<T, C> : ListBase<C>, IEditable
    where T : EditableListBase<T, C>
    where C : BusinessBase
{
    readonly List<C> _deleted = new();

    internal override bool ReadOnly => false;
    public bool IsChild { get; private set; }
    public object? Parent { get; private set; }
    public bool AllowNew { get; set; }
    public bool IsDirty => _deleted.Count > 0 || this.Any(i => i.IsDirty);
    public bool IsValid => this.All(i => i.IsValid);

    public event EventHandler<SavedEventArgs>? Saved;

    public T Save() => (T)Portal.Save(this);
    public Task<T> SaveAsync() => Portal.Async(Save);

    /// <summary>Deletes the removed items, then inserts or updates the dirty ones, passing args.</summary>
    protected void Child_Update(params object?[] args) => UpdateItems(ApplicationContext, args);

    void UpdateItems(ApplicationContext ctx, object?[]? args)
    {
        foreach (var item in _deleted.ToList()) Portal.UpdateChild(ctx, item, args);
        _deleted.Clear();
        foreach (var item in this.ToList()) Portal.UpdateChild(ctx, item, args);
    }

    protected override void InsertItem(int index, C item)
    {
        base.InsertItem(index, item);
        Adopt(item);
    }

    protected override void SetItem(int index, C item)
    {
        Forget(this[index]);
        base.SetItem(index, item);
        Adopt(item);
    }

    protected override void RemoveItem(int index)
    {
        Forget(this[index]);
        base.RemoveItem(index);
        Changed();
    }

    protected override void ClearItems()
    {
        foreach (var item in this) Forget(item);
        base.ClearItems();
        Changed();
    }

    void Adopt(C item)
    {
        IEditable e = item;
        e.Parent = this;
        e.MarkChild();
        e.Context ??= ApplicationContext;
        Changed();
    }

    void Forget(C item)
    {
        if (item.IsNew) return;
        item.DeleteChild();
        _deleted.Add(item);
    }

    void Changed()
    {
        if (!Loading) (Parent as IEditable)?.ChildChanged(new ChildChangedEventArgs(this));
    }

    object? IEditable.Parent { get => Parent; set => Parent = value; }
    bool IEditable.IsNew => false;
    bool IEditable.IsDeleted => false;
    void IEditable.MarkChild() => IsChild = true;
    void IEditable.SetState(bool isNew, bool dirty) { }
    void IEditable.ChildChanged(ChildChangedEventArgs e) => (Parent as IEditable)?.ChildChanged(e);
    void IEditable.UpdateChild(ApplicationContext ctx, object?[]? args) => UpdateItems(ctx, args);
    void IEditable.OnSaved(object result) => Saved?.Invoke(this, new SavedEventArgs(result));
}
