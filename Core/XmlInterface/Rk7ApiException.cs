/*
 * Carries an RkErrors value beside the message for callers to branch on.
 */
using System;

namespace Core.XmlInterface;

public class Rk7ApiException : Exception
{
    public RkErrors Error { get; }

    public Rk7ApiException(RkErrors error, string message) : base(message)
    {
        Error = error;
    }
}
