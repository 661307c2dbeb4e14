/*
 * Error message that carries the exception that caused it plus an optional URI to send the request
 * to instead. Source and target go to the base as empty strings, and the one-argument form leaves
 * the URI null.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public class RedirectMessage : ErrorMessage
    {
        private string redirectionUri;

        public string RedirectionUri
        {
            get { return redirectionUri; }
            set { redirectionUri = value; }
        }

        public RedirectMessage(Exception cause)
            : this(cause, null)
        {

        }

        public RedirectMessage(Exception cause, string redirectionUri)
            : base(string.Empty, string.Empty, cause)
        {
            this.redirectionUri = redirectionUri;
        }
    }
}
