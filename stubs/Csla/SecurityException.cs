// Small working replacement of the CSLA .NET members this library calls (the real package is not served here).
namespace Csla.Security;

/// <summary>Thrown when authorization refuses an operation or a property write.</summary>
public class SecurityException(string message) : Exception(message);
