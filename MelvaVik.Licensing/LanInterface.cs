namespace MelvaVik.Licensing;

/// <summary>
/// One IPv4 address of an active network interface, as the UI picker lists it.
/// </summary>
public sealed record LanInterface(
    string Name,
    string Description,
    string Address,
    string InterfaceType);
