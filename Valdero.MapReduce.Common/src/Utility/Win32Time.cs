using System;
using System.Runtime.InteropServices;

namespace Valdero.MapReduce.Utility
{
	/// <summary>
	/// This is the class that uses the win 32 API to retrieve high precision of time
	/// </summary>
	public static class Win32Time
	{
		/// <summary>
		/// To call the win 32 function in order to retrive a timestamp which keep a high precision
		/// </summary>
		/// <param name="lpPerformanceCounter">The timestamp</param>
		/// <returns>Whether the call success</returns>
		[DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCounter);

		/// <summary>
		/// To retrieve the frequency of the timestamp in order to convert the timestamp to a "physical" time
		/// </summary>
		/// <param name="lpFrequency">The frequency</param>
		/// <returns>Whether the call success</returns>
		[DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceFrequency")]
		private static extern bool QueryPerformanceFrequency(out long lpFrequency);

		/// <summary>
		/// The public interface for query the counter
		/// </summary>
		/// <returns>The timestamp, or 0 when the call fails</returns>
		public static long QueryPerformanceCounter()
		{
            // If the imported call fails without throwing, its result is ignored and the value
            // written to the out argument is returned as it is.
            long lpPerformance;

            // Only exceptions turn into 0, for example a failed load of the DLL. Callers must
            // treat 0 as an unusable reading.
            try
            {
                QueryPerformanceCounter(out lpPerformance);
            }
            catch (Exception)
            {
                lpPerformance = 0;
            }

			return lpPerformance;
		}

		/// <summary>
		/// The public interface for QueryFreuency()
		/// </summary>
		/// <returns>The frequency, or 0 when the call fails</returns>
		public static long QueryPerformanceFrequency()
		{
			// Dividing a counter difference by this frequency gives seconds. A 0 returned on
			// failure would make that division fail, so check it first.
			long lpFrequency;

            try
            {
                QueryPerformanceFrequency(out lpFrequency);
            }
            catch (Exception)
            {
                lpFrequency = 0;
            }
            
            return lpFrequency;
		}
	}//end of class
}//end of namespace
