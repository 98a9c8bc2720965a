using Core.TerminalProcessor.Model;

namespace Core.TerminalProcessor;

public enum OpResults
{
    Fail,
    Ok
}
