/*
 * Logging contract with a text overload and an exception overload.
 */
using System;

namespace SolreVia.Shell
{
    public interface ILogger { void WriteLine(string message); void WriteLine(Exception ex); }
}
