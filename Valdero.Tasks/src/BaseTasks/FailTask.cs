using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Valdero.Tasks.BaseTasks
{
    public enum FailureMode
    {
        OutputFailure,
        CrashFailure
    }

    [Serializable]
    public class FailTask:LocationAwareBase, ITask
    {
        private float failureProbability;

        public float FailureProbability
        {
            get { return failureProbability; }
            set { 
                float f = value;
                if (f > 1)
                {
                    f = 1F;
                }
                else if (f < 0)
                {
                    f = 0F;
                }
                failureProbability = f; 
            }
        }

        private int executionTime;

        public int ExecutionTime
        {
            get { return executionTime; }
            set { executionTime = value; }
        }

        private FailureMode failureMode;

        public FailureMode FailureMode
        {
            get { return failureMode; }
            set { failureMode = value; }
        }

        private IList<String> inputFiles=new List<String>();



        public IList<string> InputFiles
        {
            get { return inputFiles; }
            set { inputFiles = value; }
        }
        private IList<string> outputFiles=new List<string>();

        public IList<string> OutputFiles
        {
            get { return outputFiles; }
            set { outputFiles = value; }
        }

        int outputFileFailCount=1;
       
        /// <summary>
        /// Defined all those file that has not to be produced in case of output
        /// failure. That is, if there are N output files with outputFileFailCount=1
        /// this implies that your task will produce N-1 output files and it will not produce
        /// the first output file of the list of N output files.
        /// </summary>
        public int OutputFileFailCount
        {
            get { return outputFileFailCount; }
            set { outputFileFailCount = value; }
        }

        int fileSize = 1024;
        
        /// <summary>
        /// Size of the output files. 
        /// </summary>
        public int FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }

        /// <summary>
        /// Creates a new instance of a FailTask.
        /// </summary>
        /// <param name="failureProability">the probability (between 0.0 and 1.0) of having a failure on the remote execution node.</param>
        /// <param name="executionTime">indicates how long in milliseconds this task is executed.</param>
        /// <param name="failureMode">the mode of the failure, could OutputFailure (i.e. without generating the output file) or CrashFailure.</param>
        public FailTask(float failureProability, int executionTime, FailureMode failureMode)
            : this(failureProability, executionTime, failureMode, new List<String>())
        {
        }

        /// <summary>
        /// Creates a new instance of a FailTask.
        /// </summary>
        /// <param name="failureProbability">the probability (between 0.0 and 1.0) of having a failure on the remote execution node.</param>
        /// <param name="executionTime">indicates how long in milliseconds this task is executed.</param>
        /// <param name="failureMode">the mode of the failure, could OutputFailure (i.e. without generating the output file) or CrashFailure.</param>
        /// <param name="inputFiles">a list of absolute paths to the files to be passed to the underlying tasks.</param>
        public FailTask(float failureProbability, int executionTime, FailureMode failureMode, IList<String> inputFiles)
        {
            this.FailureProbability = failureProbability;
            this.ExecutionTime = executionTime;
            this.FailureMode = failureMode;
            this.InputFiles = inputFiles;
        }



        /// <summary>
        /// Executes the FailTask.
        /// </summary>
        public void Execute()
        {
            DumpSettings();
            ValidateInputFiles();

            Console.WriteLine("2. Starting Execution...");
            Thread.Sleep(executionTime);
            Random rnd=new Random();
            if (rnd.NextDouble() < failureProbability)
            {
                if (failureMode == FailureMode.OutputFailure)
                {
                    ProduceOutputFiles(outputFileFailCount);
                }
                else if (failureMode == FailureMode.CrashFailure)
                {
                    throw new Exception("Simulating Crash Failure");
                }
            }
            else
            {
                ProduceOutputFiles(0);
            }
            Console.WriteLine("3. Execution Completed.");
        }


        private void DumpSettings()
        {
            Console.WriteLine("0. Execution Settings:");

            Console.WriteLine("   - Failure Probability: " + failureProbability);
            Console.WriteLine("   - Failure Mode: " + failureMode);
            Console.WriteLine("   - Execution Time (ms): " + executionTime);
            Console.WriteLine("   - Output File Size (kilo bytes): " + fileSize);
            Console.WriteLine("   - Output Fail File Count: " + outputFileFailCount);
            Console.WriteLine("   - Input Files:");
            foreach (String file in inputFiles)
            {
                Console.WriteLine("       + " + file);
            }
            Console.WriteLine("   - Output Files:");
            foreach (String file in outputFiles)
            {
                Console.WriteLine("       + " + file);
            }
        }

        private void ValidateInputFiles()
        {
            Console.WriteLine("1. Validating input files...");
            foreach (String file in inputFiles)
            {
                String filePath = Path.Combine(this.WorkingDirectory, file);
                Console.Write("- Checking: {0} ...", filePath);
                if (!File.Exists(filePath))
                {
                    throw new Exception("Missing input file => " + filePath);
                }
                Console.WriteLine(" [OK]");
            }

        }

        private void ProduceOutputFiles(int count)
        {
            Console.WriteLine("2. Generating output files..");
            if (outputFiles.Count > 0)
            {
                while (count < outputFiles.Count)
                {
                    CreateBinaryFile(Path.Combine(WorkingDirectory, outputFiles[count]));
                    count++;
                }
            }

        }

        private void CreateBinaryFile(string filePath)
        {
            int bufferSize = GetBufferSize();
            byte[] buffer = new byte[bufferSize];
            Console.Write("Generating: {0} ...", filePath);
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                if (fileSize != 0)
                {
                    int i = bufferSize;
                    while (i <= fileSize)
                    {
                        fs.Write(buffer, 0, buffer.Length);
                        i += bufferSize;
                    }

                    int r = fileSize - (i - bufferSize);
                    byte[] lastBlock = new byte[r];
                    fs.Write(lastBlock, 0, r);
                }
            }
            Console.WriteLine(" [OK]");
        }

        private int GetBufferSize()
        {
            int bufferSize = 1024;
            if (fileSize < 1024)
            {
                bufferSize = fileSize;
            }
            return bufferSize;
        }
    }
}
