/*
 * Generic storage contract: fetch objects by key or by a query object, save objects, and
 * initialise or shut down the store.
 */
using System.Collections.Generic;
namespace Valdero.Persistence {
	public interface IPersistenceProvider {
		T GetObjectByKey<T>(object key);
		IList<T> GetObjectList<T>(object query);
		void Initialise();
		void SaveObject(object o);
		void Shutdown();
	}
}
