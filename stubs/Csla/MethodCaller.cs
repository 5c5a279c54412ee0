// Small working replacement of the CSLA .NET members this library calls (the real package is not served here).
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Csla.Reflection;

/// <summary>Finds and calls the data portal handler marked with an attribute.</summary>
internal static class MethodCaller
{
    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    static IEnumerable<MethodInfo> Marked(Type type, Type attribute)
    {
        for (var t = type; t != null; t = t.BaseType)
            foreach (var m in t.GetMethods(Flags))
                if (m.IsDefined(attribute, false))
                    yield return m;
    }

    static bool Injected(ParameterInfo p) => p.IsDefined(typeof(InjectAttribute), false);

    internal static bool Has(Type type, Type attribute) => Marked(type, attribute).Any();

    /// <summary>The handler whose non-injected parameters take args; exact types win ties.</summary>
    internal static MethodInfo? Find(Type type, Type attribute, object?[] args)
    {
        MethodInfo? best = null;
        var bestScore = -1;
        foreach (var m in Marked(type, attribute))
        {
            var ps = m.GetParameters().Where(p => !Injected(p)).ToArray();
            if (ps.Length != args.Length) continue;
            var score = 0;
            for (var i = 0; i < ps.Length && score >= 0; i++)
            {
                var (pt, a) = (ps[i].ParameterType, args[i]);
                if (a == null ? pt.IsValueType && Nullable.GetUnderlyingType(pt) == null : !pt.IsInstanceOfType(a))
                    score = -1;
                else if (a?.GetType() == pt)
                    score++;
            }
            if (score > bestScore) (best, bestScore) = (m, score);
        }
        return best;
    }

    /// <summary>Calls m with args in the non-injected slots; handler exceptions surface unwrapped.</summary>
    internal static object? Invoke(object target, MethodInfo m, object?[] args, IServiceProvider services)
    {
        var i = 0;
        var values = m.GetParameters()
            .Select(p => Injected(p) ? services.GetRequiredService(p.ParameterType) : args[i++])
            .ToArray();
        return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values, null);
    }
}
