/*
 * Describes a service by its URI, its name and a list of attribute strings.
 */
using System;
using System.Collections.Generic;

namespace Valdero.Entity
{
    public interface IServiceDescription
    {
        string Uri { get; }
        string Name { get; }
        IList<string> Attributes { get; }
    }
}
