/*
 * A string-to-string property bag whose indexer holds a private lock around each single read and
 * write.
 */
using System.Collections.Generic;
namespace Valdero.Runtime {
	public class Context {
		/// <summary>
		/// Reading a name that was never set throws KeyNotFoundException from the dictionary;
		/// setting a name adds it or overwrites the old value.
		/// </summary>
		public string this[string propertyName] {
			get {
				lock (sychLock) {
					return context[propertyName];
				}
			}
			set {
				lock (sychLock) {
					context[propertyName] = value;
				}
			}
		}
		private bool IsValidPropertyName(string propertyName) {
			return true;
		}
		private object sychLock = new object();
		private IDictionary<string, string> context = new Dictionary<string, string>();
	}
}
