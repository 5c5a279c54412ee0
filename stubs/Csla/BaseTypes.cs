// Small working replacement of the CSLA .NET members this library calls (the real package is not served here).
using System.Linq.Expressions;
using Csla.Core;

namespace Csla;

/// <summary>Editable root or child business object.</summary>
public abstract class BusinessBase<T> : Core.BusinessBase where T : BusinessBase<T>
{
    protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> property) => new(NameOf(property));

    /// <summary>Saves a root (Insert, Update or DeleteSelf) and returns it.</summary>
    public T Save() => (T)Portal.Save(this);
    public Task<T> SaveAsync() => Portal.Async(Save);
}

/// <summary>Read-only business object.</summary>
public abstract class ReadOnlyBase<T> : ObjectBase where T : ReadOnlyBase<T>
{
    protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> property) => new(NameOf(property));
}

/// <summary>Command object run by the data portal's Execute.</summary>
public abstract class CommandBase<T> : ObjectBase where T : CommandBase<T>
{
    protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> property) => new(NameOf(property));
}

/// <summary>Editable list of child objects.</summary>
public abstract class BusinessListBase<T, C> : EditableListBase<T, C>
    where T : BusinessListBase<T, C>
    where C : Core.BusinessBase { }

/// <summary>Editable list of child objects, for data binding.</summary>
public abstract class BusinessBindingListBase<T, C> : EditableListBase<T, C>
    where T : BusinessBindingListBase<T, C>
    where C : Core.BusinessBase { }

/// <summary>Read-only list; items are added only in LoadListMode.</summary>
public abstract class ReadOnlyListBase<T, C> : ListBase<C> where T : ReadOnlyListBase<T, C> { }

/// <summary>Read-only list of key/value pairs.</summary>
public abstract class NameValueListBase<K, V> : ListBase<NameValueListBase<K, V>.NameValuePair>
{
    public class NameValuePair(K key, V value)
    {
        public K Key { get; } = key;
        public V Value { get; } = value;
    }

    public bool ContainsKey(K key) => this.Any(p => Equals(p.Key, key));

    public NameValuePair? GetItemByKey(K key) => this.FirstOrDefault(p => Equals(p.Key, key));
}
