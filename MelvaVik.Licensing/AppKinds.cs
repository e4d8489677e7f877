namespace MelvaVik.Licensing;

/// <summary>
/// The MelvaVik app kinds, sent to the server with the activation request.
/// </summary>
public static class AppKinds
{
    /// <summary>
    /// Sent verbatim in the activation request, so renaming a value changes what the server
    /// receives for new activations.
    /// </summary>
    public const string Admin = "admin";
    public const string Worker = "worker";
    public const string Server = "server";
}
