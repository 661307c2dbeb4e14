// STAND-IN: part of the container host (see Program.cs). Keeps the messages whose deferred
// send failed and sends them again when their service is announced back.
using System;
using System.Collections.Generic;
using Valdero.Entity;
using Valdero.MessageStore;

namespace Valdero.Runtime.Hosting
{
    public class InMemoryMessageStore : IMessageStore
    {
        private readonly List<IMessageStoreEntry> entries = new List<IMessageStoreEntry>();

        public void Add(IMessageStoreEntry entry)
        {
            lock (entries)
            {
                entries.Add(entry);
            }
        }

        /// <summary>
        /// Sends again the messages kept for the service, and hands each reply to its callback.
        /// </summary>
        public void Notify(IServiceDescription serviceDescription)
        {
            List<IMessageStoreEntry> due;
            lock (entries)
            {
                due = entries.FindAll(e => e.ServiceDescription.Uri == serviceDescription.Uri
                    && e.ServiceDescription.Name == serviceDescription.Name);
                entries.RemoveAll(due.Contains);
            }
            foreach (IMessageStoreEntry entry in due)
            {
                Message reply = MessageDispatcher.SendMessage(entry.Request.SourceNode, entry.ServiceDescription.Uri,
                    entry.Request, true, entry.ResponseCallback);
                entry.Dispatched = true;
                if (reply != null && entry.ResponseCallback != null)
                {
                    entry.ResponseCallback(reply);
                }
            }
        }

        public void Shutdown()
        {
            lock (entries)
            {
                entries.Clear();
            }
        }
    }
}
