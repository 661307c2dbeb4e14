/*
 * Exception carrying only a message, with no inner exception.
 */
using System;

namespace Valdero.MapReduce.Common
{
    public class TypeException : Exception
    {
        public TypeException(string message): base(message) {} 
    }    
}
