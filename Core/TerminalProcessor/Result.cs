
/*
 * Declares a two-state operation result in which Fail is zero, the default.
 */
namespace Core.TerminalProcessor;

public enum OpResults
{
    Fail,
    Ok
}
