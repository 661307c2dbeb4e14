/*
 * Builds and checks the local file names that link map spills, merged partition outputs and final
 * output. Temp files are named taskID-partition-number, intermediate files taskID-partition, and
 * final files the bare taskID. Each Check method returns the name only if that file exists, else
 * null.
 */
#region Using directives
using System.IO;
#endregion

namespace Valdero.MapReduce.Execution
{
    public static class MapReduceOutputFile
    {
        public static string CheckTempFile(string taskID, int partition, int number)
        {
            string tempFile = GetTempFile(taskID, partition, number);
            if (File.Exists(tempFile))
            {
                return tempFile;
            }
            else
                return null;
        }
        public static string GetTempFile(string taskID, int partition, int number)
        {
            return string.Format("{0}-{1}-{2}", taskID, partition, number);
        }
        public static string CheckIntermediateFile(string taskID, int partition)
        {
            string intermediateFile = GetIntermediateFile(taskID, partition);
            if (File.Exists(intermediateFile))
            {
                return intermediateFile;
            }
            else
                return null;
        }
        public static string GetIntermediateFile(string taskID, int partition)
        {
            return string.Format("{0}-{1}", taskID, partition);
        }
        public static string CheckFinalFile(string taskID)
        {
            string finalFile = GetFinalFile(taskID);
            if (File.Exists(finalFile))
            {
                return finalFile;
            }
            else
                return null;
        }
        public static string GetFinalFile(string taskID)
        {
            return string.Format("{0}",taskID);
        }
        /// <summary>
        /// Parses the number after the last '-', which fits intermediate names: "m7-3" gives 3. On
        /// a temp name it yields the spill number instead.
        /// </summary>
        public static int GetPartition(string intermediateFile)
        {
            int lastIndex = intermediateFile.LastIndexOf('-');
            int mapID = int.Parse(intermediateFile.Substring(lastIndex + 1));
            return mapID;
        }
        /// <summary>
        /// Returns everything before the last '-', so "m7-3" gives "m7", and a task id that itself
        /// contains dashes stays whole.
        /// </summary>
        public static string GetTaskID(string intermediateFile)
        {
            int lastIndex = intermediateFile.LastIndexOf('-');
            return intermediateFile.Substring(0, lastIndex);
        }
    }
}
