/*
 * An error message that wraps the error behind a job rejection and exposes that wrapped error as
 * InnerCause.
 */
using System;
using Valdero.Entity;
namespace Valdero.Runtime.Common
{
    [Serializable]
    public class JobRejectMessage : Valdero.Entity.ErrorMessage
    {
        private ErrorMessage error;

        public JobRejectMessage(ErrorMessage message)
        {
            error = message;
        }

        public ErrorMessage InnerCause
        {
            get { return error; }
        }

    }

}
