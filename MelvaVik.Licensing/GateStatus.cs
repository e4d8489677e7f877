/*
 * Three-way gate outcome, with explicit numeric values from 0 to 2.
 */
namespace MelvaVik.Licensing;

public enum GateStatus
{
    Allowed = 0,
    NeedsActivation = 1,
    Blocked = 2,
}
