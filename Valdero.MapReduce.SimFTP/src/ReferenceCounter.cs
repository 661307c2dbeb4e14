/*
 * Integer counter that starts at zero and is raised or lowered one step per call, with each change
 * made under a lock on the instance.
 */
namespace Valdero.MapReduce.SimFTP
{
	/// <summary>
	/// Summary description for ReferenceCounter.
	/// </summary>
	internal class ReferenceCounter
	{
		public int Counter
		{
			get {return counter;}
		}
		int counter;

		public ReferenceCounter()
		{
			counter = 0;
		}

		public int IncreaseCounter()
		{
			lock (this)
			{
				counter++;
			}
			return counter;
		}

		public int DecreaseCounter()
		{
			lock (this)
			{
				counter--;
			}
			return counter;
		}
	}
}
