using System;

namespace Valdero.Entity
{
    /// <summary>
    /// Reply that carries no content: the request was handled and there is nothing to answer.
    /// </summary>
    [Serializable]
    public class EmptyMessage : Message
    {
        public EmptyMessage()
        {
        }
    }
}
