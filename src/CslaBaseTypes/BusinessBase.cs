using Csla;
using System.Runtime.CompilerServices;

namespace GardeTro.Library.CslaBaseTypes;

/// <summary>
/// Project base for editable business objects.
/// </summary>
[Serializable]
public abstract class BusinessBase<T> : Csla.BusinessBase<T> where T :
Csla.BusinessBase<T>
{
    /// <summary>
    /// Protected so instances come from the data portal, not direct construction.
    /// </summary>
    protected BusinessBase() { /* Require use of factory methods */ }
}
