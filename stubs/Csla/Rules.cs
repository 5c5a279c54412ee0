// Small working replacement of the CSLA .NET members this library calls (the real package is not served here).
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Csla.Core;

namespace Csla.Rules;

/// <summary>
/// Lacks ExecuteMethod, which the CSLA enumeration also has.
/// </summary>
public enum AuthorizationActions { CreateObject, GetObject, EditObject, DeleteObject, WriteProperty, ReadProperty }

public interface IRuleContext
{
    object Target { get; }
    void AddErrorResult(string description);
}

public interface IBusinessRule
{
    IPropertyInfo? PrimaryProperty { get; }
    void Execute(IRuleContext context);
}

public interface IAuthorizationRule
{
    AuthorizationActions Action { get; }
    /// <summary>The property a property rule is for; null for an object rule.</summary>
    IMemberInfo? Element { get; }
    bool HasPermission(ApplicationContext context);
}

/// <summary>Base of validation rules; runs when its PrimaryProperty changes or on CheckRules.</summary>
public abstract class BusinessRule : IBusinessRule
{
    public IPropertyInfo? PrimaryProperty { get; set; }
    protected virtual void Execute(IRuleContext context) { }
    void IBusinessRule.Execute(IRuleContext context) => Execute(context);
}

public class BrokenRule(string description, string? property, IBusinessRule rule)
{
    public string Description { get; } = description;
    public string? Property { get; } = property;
    internal IBusinessRule Rule { get; } = rule;
}

public class BrokenRulesCollection : ReadOnlyCollection<BrokenRule>
{
    internal BrokenRulesCollection() : base(new List<BrokenRule>()) { }
    internal List<BrokenRule> List => (List<BrokenRule>)Items;
    /// <summary>
    /// Counts every broken rule, because this stub keeps no severity. In CSLA only rules of Error
    /// severity count.
    /// </summary>
    public int ErrorCount => Count;
}

public class ValidationException(string message) : Exception(message);

sealed class RuleContext(object target, IBusinessRule rule, BrokenRulesCollection broken) : IRuleContext
{
    public object Target => target;
    public void AddErrorResult(string description) =>
        broken.List.Add(new BrokenRule(description, rule.PrimaryProperty?.Name, rule));
}

/// <summary>Rule made from [Required] on a CLR property.</summary>
sealed class RequiredRule : BusinessRule
{
    readonly RequiredAttribute _required;

    public RequiredRule(string property, RequiredAttribute required)
    {
        PrimaryProperty = new PropertyInfo<object>(property);
        _required = required;
    }

    protected override void Execute(IRuleContext context)
    {
        var name = PrimaryProperty!.Name;
        if (!_required.IsValid(((ObjectBase)context.Target).Fields.Get<object>(name)))
            context.AddErrorResult($"{name} required");
    }
}

/// <summary>An object's business and property rules, and the per-type object authorization rules.</summary>
public class BusinessRules
{
    static readonly Dictionary<Type, List<IAuthorizationRule>> TypeRules = new();
    static readonly HashSet<Type> Loaded = new();

    readonly Core.BusinessBase _target;
    readonly List<IBusinessRule> _rules = new();
    readonly List<IAuthorizationRule> _authorization = new();
    internal readonly BrokenRulesCollection Broken = new();

    internal BusinessRules(Core.BusinessBase target) => _target = target;

    /// <summary>Adds an object authorization rule for a type; a second rule for the same action is refused.</summary>
    public static void AddRule(Type objectType, IAuthorizationRule rule)
    {
        lock (TypeRules)
        {
            if (!TypeRules.TryGetValue(objectType, out var rules)) TypeRules[objectType] = rules = new();
            if (rules.Any(r => r.Action == rule.Action && r.Element?.Name == rule.Element?.Name))
                throw new ArgumentException($"{objectType.Name} already has a {rule.Action} rule", nameof(rule));
            rules.Add(rule);
        }
    }

    /// <summary>True when no rule names the action or one of those that do passes.</summary>
    public static bool HasPermission(ApplicationContext context, AuthorizationActions action, Type objectType)
    {
        List<IAuthorizationRule> rules;
        lock (TypeRules)
        {
            if (Loaded.Add(objectType))
                foreach (var m in objectType.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.IsDefined(typeof(ObjectAuthorizationRulesAttribute), false))
                        m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
            rules = TypeRules.GetValueOrDefault(objectType)?.Where(r => r.Action == action).ToList() ?? [];
        }
        return rules.Count == 0 || rules.Any(r => r.HasPermission(context));
    }

    public void AddRule(IBusinessRule rule) => _rules.Add(rule);

    public void AddRule(IAuthorizationRule rule) => _authorization.Add(rule);

    /// <summary>
    /// Returns nothing here, where CSLA returns the names of the properties the rules touched.
    /// </summary>
    public void CheckRules()
    {
        Broken.List.Clear();
        _rules.ForEach(Run);
    }

    public void CheckRules(IPropertyInfo property)
    {
        var rules = _rules.Where(r => r.PrimaryProperty?.Name == property.Name).ToList();
        Broken.List.RemoveAll(b => rules.Contains(b.Rule));
        rules.ForEach(Run);
    }

    void Run(IBusinessRule rule) => rule.Execute(new RuleContext(_target, rule, Broken));

    internal bool CanWrite(IPropertyInfo property)
    {
        var rules = _authorization
            .Where(r => r.Action == AuthorizationActions.WriteProperty && r.Element?.Name == property.Name).ToList();
        var context = _target.ApplicationContext;
        return rules.Count == 0 || context != null && rules.Any(r => r.HasPermission(context));
    }
}
