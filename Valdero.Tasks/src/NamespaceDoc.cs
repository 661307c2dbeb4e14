/*
 * Declares an empty internal class in the Valdero.Tasks namespace.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using Valdero.Tasks.BaseTasks;

namespace Valdero.Tasks
{
    class NamespaceDoc
    {
    }
}
