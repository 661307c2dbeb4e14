using System;
using System.Threading;

namespace Valdero.Execution {
    public class ThreadEventArgs : EventArgs {
        private string workUnitId;
        private Thread threadRef;

        public string WorkUnitId {
            get {
                return this.workUnitId;
            }
        }

        public Thread ThreadReference {
            get {
                return this.threadRef;
            }
        }

        public ThreadEventArgs(string workUnitId, Thread threadRef) {
            this.workUnitId = workUnitId;
            this.threadRef = threadRef;
        }
    }

    public sealed class ThreadTerminator {
        private const int SLEEP_TIME = 1000;

        private DateTime startTime;
        private TimeSpan timeout;
        private Thread threadReference;
        private string workUnitId;

        public event EventHandler<ThreadEventArgs> Terminated;

        public ThreadTerminator( string workUnitId, Thread threadReference, TimeSpan timeout ) {
            this.workUnitId = workUnitId;
            this.threadReference = threadReference;
            this.timeout = timeout;
            this.startTime = DateTime.Now;
        }

        public void Monitor() {
            try {
                while( true ) {
                    if( DateTime.Now.Subtract( timeout ) >= this.startTime || 
                        this.threadReference.IsAlive == false ) {
                        break;
                    }

                    Thread.Sleep( ThreadTerminator.SLEEP_TIME );
                }

                if( this.threadReference.IsAlive ) {
                    this.threadReference.Abort();
                }
            } catch( Exception ){
            } finally {
                if( this.Terminated != null ) {
                    this.Terminated(this, 
                        new ThreadEventArgs( this.workUnitId, this.threadReference));
                }
            }
        }
    }
}
