/*
 * Holds a composite format string whose {0} receives the invalid argument's name.
 */
using System;

namespace Valdero.Entity
{
    public static class ErrorMessages
    {
        public const string ArgumentException = "Argument invalid for {0}";
    }
}
