/*
 * Serializable log severities, numbered upward from Debug at zero to All.
 */
using System;

namespace Valdero
{
    [Serializable]
    public enum LogLevel
    {
        Debug = 0,
        Info,
        Warn,
        Error,
        All,
    }
}
