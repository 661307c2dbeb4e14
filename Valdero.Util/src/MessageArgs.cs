/*
 * Carries a string-to-string property map as event data; ValderoTcpListener raises OnReceive with
 * one of these for each received message.
 */
using System;
using System.Collections.Generic;

namespace Valdero
{
    public class MessageArgs : EventArgs
    {
        private IDictionary<string, string> properties;

        public IDictionary<string, string> Properties
        {
            set
            {
                properties = value;
            }

            get
            {
                return properties;
            }
        }

        public MessageArgs(IDictionary<string, string> properties)
        {
            this.properties = properties;
        }
    }
}
