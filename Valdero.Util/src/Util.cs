/*
 * Static helpers for GUID checks, linear back-off, collection conversion, date differences,
 * per-user folder paths and an environment diagnostic dump. The path helpers all end in the
 * private GetDataPath, which picks either the system temp folder or the roaming application-data
 * folder, nests fixed product subfolders under it, and creates the directory on request, logging
 * through the shared static logger. Placeholder expansion chains as well: ExpandVariables calls
 * ExpandVariable for UserHome and then UserProjects, and those resolve through GetUserHome and
 * GetProjectDir. Apart from the logger, the only shared state is the two placeholder strings,
 * which are writable public fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using System.Diagnostics;

namespace Valdero
{
    /// <summary>
    /// Class Util. This class is used to provide utility methods.
    /// </summary>
    public static class Util
    {
        #region members
        /// <summary>
        /// Only GetDataPath uses it, to log a debug line when it creates a directory.
        /// </summary>
        private static readonly Logger logger = new Logger();

        /// <summary>
        /// A public writable field rather than a constant, so reassigning it changes which text
        /// ExpandUserHome and ExpandVariable look for and replace.
        /// </summary>
        public static string UserHome = "($UserHome)";
        /// <summary>
        /// ExpandVariable replaces this token with the project root from GetProjectDir(null,
        /// false).
        /// </summary>
        public static string UserProjects = "($UserProjects)";
        #endregion

        #region methods

        public static string GetVersion()
        {
            // Reads the Version entry of the generated resource class.
            return Properties.Resources.Version;
        }

        /// <summary>
        /// Check if a given string represents a valid GUID
        /// </summary>
        /// <param name="guid">the string to check</param>
        /// <returns>true if the string represent a valid GUID, false otherwise</returns>
        public static bool IsValidGuid(string guid)
        {
            // Every exception is swallowed by the empty catch below and turns into false,
            // including a null argument failing on Length and a FormatException from the Guid
            // constructor.
            try
            {
                // Only the 36-character hyphenated form passes, so braced or 32-digit forms that
                // the Guid constructor would accept are rejected here.
                if (guid.Length != 36)
                {
                    return false;
                }
                
                //  x-x-x-x-x -- no x's or no '-'s
                //  012345678
                if (guid[8] != '-') return false;
                // Together with index 8, hyphens at 13, 18 and 23 give the 8-4-4-4-12 grouping, as
                // in aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee.
                if (guid[13] != '-') return false;
                if (guid[18] != '-') return false;
                if (guid[23] != '-') return false;
                
                //  Forget the heuristics, let the platform determine the validity
                Guid guidFromString = new Guid(guid);

                // Reaching this line means the constructor parsed the text; the parsed value is
                // not needed, only the fact that no exception was thrown.
                return true;

            }
            catch
            {
            }

            // Reached for a wrong length, a misplaced hyphen, or any exception caught above.
            return false;
        }

        /// <summary>
        /// Computes the path and if it doesn't exists it creates it.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="createIfNeeded"></param>
        /// <returns></returns>
        public static string GetTempPath(string path, bool createIfNeeded)
        {
            // requireTemp true roots the result in the system temp folder instead of application
            // data.
            return GetDataPath(path, createIfNeeded, true);
        }

        public static string GetDataPath(string path, bool createIfNeeded)
        {
            // requireTemp false roots the result in the roaming application-data folder.
            return GetDataPath(path, createIfNeeded, false);
        }

        /// <summary>
        /// Appends the the current process name onto the given data path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="createIfNeeded"></param>
        /// <returns></returns>
        public static string GetDataPathByProcess(string path, bool createIfNeeded)
        {
            // A null path is rejected here, whereas the private GetDataPath quietly turns null
            // into an empty string.
            if (path == null)
            {
                throw new ArgumentNullException("path"); 
            }
            Process process = Process.GetCurrentProcess();

            if (process != null)
            {
                // The process name is placed in front of the caller's path, so process Worker with
                // path logs ends in the product folders, then Worker, then logs.
                path = Path.Combine(process.ProcessName, path);
            }

            return GetDataPath(path, createIfNeeded, false);
        }



        /// <summary>
        /// Shared worker for the three public path helpers; it returns the combined path whether or
        /// not the directory exists, unless createIfNeeded asks for it to be made.
        /// </summary>
        private static string GetDataPath(string path, bool createIfNeeded, bool requireTemp)
        {
            if (path == null)
            {
                // An empty path makes the result the product folder itself.
                path = string.Empty;
            }

            string appDataPath;
            string valdero;

            if (requireTemp)
            {
                // The temp branch nests one product folder under temp, while the other branch
                // nests two folders, maker then product, under application data.
                appDataPath = Path.GetTempPath();
                valdero = Path.Combine("Valdero", path);
            }
            else
            {
                appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                valdero = Path.Combine(Path.Combine("Zalsanor", "Valdero"), path);
            }

            string fullPath = Path.Combine(appDataPath, valdero);

            // The directory is created only when requested and missing; Directory.CreateDirectory
            // also creates any missing parent folders.
            if (createIfNeeded && !Directory.Exists(fullPath))
            {
                logger.Debug("Creating Directory: {0} ", fullPath);
                DirectoryInfo directory = Directory.CreateDirectory(fullPath);
            }

            return fullPath;
        }

        /// <summary>
        /// Returns a string representation of a new GUID
        /// </summary>
        /// <returns>
        ///	The generated GUID for .Net
        /// </returns>
        /// <remarks>
        /// It uses Guid.NewGuid() to generate a 128-bit integer
        /// (16 bytes) that can be used across all computers
        /// in space and time, and be assured it will be unique
        /// </remarks>
        public static string GetGloballyUniqueId()
        {
            // The default format is 36 lowercase hex characters with hyphens, the same shape
            // IsValidGuid accepts.
            string result = Guid.NewGuid().ToString();

            return result;
        }

        /// <summary>
        /// Incremental Back Off
        /// </summary>
        public static int GetNextBackOffTime(ref int attempt, int maximum)
        {
            // Linear back-off: attempt is raised to at least 1, the result is ten times attempt
            // capped at maximum, and attempt is incremented through ref. With attempt 0 and
            // maximum 35, successive calls return 10, 20, 30, then 35, because 40 is capped.
            if (attempt < 1)
                attempt = 1;
            int result = 10 * attempt;
            if (result >= maximum)
                result = maximum;
            attempt++;

            return result;
        }

        /// <summary>
        /// Converts a collection to a generic array
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static T[] ListToArray<T>(ICollection<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            // The array is sized from Count and filled by CopyTo, so an empty collection gives an
            // empty array.
            T[] result = new T[list.Count];

            list.CopyTo(result, 0);

            return result;
        }

        /// <summary>
        /// Converts an array to an IList
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <returns></returns>
        public static IList<T> ArrayToList<T>(T[] array)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            // List<T> copies the elements, so later changes to the array do not show in the
            // returned list.
            IList<T> result = new List<T>(array);

            return result;
        }

        /// <summary>
        /// This function emulates similar functionality as the DateDiff function in VB
        /// </summary>
        /// <param name="compareInterval">Interval to be used for comparison</param>
        /// <param name="startDate">The start date to compare</param>
        /// <param name="endDate">The end date to compare</param>
        /// <returns>The difference between date1 and date2 as a double</returns>
        public static double DateDiff(DateTimeInterval compareInterval, DateTime startDate, DateTime endDate)
        {
            // Stays 0 for an enum value that no case handles; results are fractional and negative
            // when endDate is earlier than startDate.
            double Value = 0;

            // End minus start: a start two days before the end gives 2 for Day.
            TimeSpan tsDiff = new TimeSpan(endDate.Ticks - startDate.Ticks);

            switch (compareInterval)
            {
                case DateTimeInterval.Tick:
                    // Tick is the only exact integral unit; the others are TimeSpan totals
                    // converted to double.
                    Value = Convert.ToDouble(tsDiff.Ticks);
                    break;
                case DateTimeInterval.Millisecond:
                    Value = Convert.ToDouble(tsDiff.TotalMilliseconds);
                    break;
                case DateTimeInterval.Second:
                    Value = Convert.ToDouble(tsDiff.TotalSeconds);
                    break;
                case DateTimeInterval.Minute:
                    Value = Convert.ToDouble(tsDiff.TotalMinutes);
                    break;
                case DateTimeInterval.Hour:
                    Value = Convert.ToDouble(tsDiff.TotalHours);
                    break;
                case DateTimeInterval.Day:
                    Value = Convert.ToDouble(tsDiff.TotalDays);
                    break;
                case DateTimeInterval.Week:
                    // Week and Fortnight divide total days by 7 and 14, so 14 days gives 2 and 1.
                    Value = Convert.ToDouble(tsDiff.TotalDays / 7);
                    break;
                case DateTimeInterval.Fortnight:
                    Value = Convert.ToDouble(tsDiff.TotalDays / 14);
                    break;
                case DateTimeInterval.Month:
                    // Month, Quarter and Year assume a 365-day year rather than calendar months:
                    // 73 days gives 73 / 365 * 12 = 2.4 months, 0.8 quarters and 0.2 years.
                    Value = Convert.ToDouble(tsDiff.TotalDays / 365 * 12);
                    break;
                case DateTimeInterval.Quarter:
                    Value = Convert.ToDouble(tsDiff.TotalDays / 365 * 4);
                    break;
                case DateTimeInterval.Year:
                    Value = Convert.ToDouble(tsDiff.TotalDays / 365);
                    break;
            }

            return Value;
        }
        #endregion

        /// <summary>
        /// Gets the user's home directory name or full path to the directory.
        /// </summary>
        public static string GetUserHome(bool bFullPath)
        {
            //  Open Question:  Is the parent folder to the specialfolder the user's home?
            //  Open Question:  For components, should the home be the same across apps?
            string personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // On Unix and macOS the Personal folder is itself taken as home; bFullPath false
            // reduces it to its last path segment.
            PlatformID id = Environment.OSVersion.Platform;
            if (id == PlatformID.MacOSX || id == PlatformID.Unix)
            {
                if (!bFullPath)
                {
                    DirectoryInfo dir = new DirectoryInfo(personalFolder);
                    personalFolder = dir.Name;
                }
            }
            else
            {
                DirectoryInfo parent = Directory.GetParent(personalFolder);
                personalFolder = bFullPath ? parent.FullName : parent.Name;
            }

            return personalFolder;
        }

        public static string ExpandUserHome(string path, bool bFullPath)
        {
            string home = GetUserHome(bFullPath);
            // Every occurrence of the UserHome token is replaced; with bFullPath false only the
            // bare folder name is inserted.
            return path.Replace(UserHome, home);
        }

        /// <summary>
        /// Only the two placeholder values are recognised; any other varName returns source
        /// unchanged.
        /// </summary>
        public static string ExpandVariable(string varName, string source)
        {
            string result = source;

            if (varName == UserHome)
            {
                // UserHome always expands to the full home path here.
                result = ExpandUserHome(source, true);
            }
            if (varName == UserProjects)
            {
                // Passing null and false returns the project root without creating it on disk.
                result = GetProjectDir(null, false);
                result = source.Replace(varName, result);
            }

            return result;
        }

        public static string ExpandVariables(string source)
        {
            // Home is expanded before projects, and each pass replaces all occurrences of its
            // token.
            string result = ExpandVariable(Util.UserHome, source);
            result = ExpandVariable(Util.UserProjects, result);
            return result;
        }

        /// <summary>
        /// Builds the full home path, then Projects, then a fixed maker folder, then name when it
        /// is not null.
        /// </summary>
        public static string GetProjectDir(string name, bool bCreate)
        {
            string projectPath = GetUserHome(true);
            projectPath = Path.Combine(projectPath, "Projects");
            projectPath = Path.Combine(projectPath, "Zalsanor");
            if (name != null)
            {
                projectPath = Path.Combine(projectPath, name);
            }
            if (bCreate)
            {
                // Directory creation is handed to IOUtil.CreateDirectory; without bCreate the path
                // is returned whether or not it exists.
                IOUtil.CreateDirectory(projectPath, false);
            }

            return projectPath;
        }

        /// <summary>
        /// Gets the environment variable value as a string.
        /// </summary>
        /// <returns>A string containing environment variables values.</returns>
        public static String GetEnvironment()
        {
            // Builds one multi-line diagnostic string covering identity, thread, directories and
            // user, then environment variables and special folder paths.
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            buffer.Append("\n " + "************ BEGIN ENV ***************** ");
            buffer.Append("\n " + "Thread.CurrentPrincipal.identity name = " + System.Threading.Thread.CurrentPrincipal.Identity.Name);
            buffer.Append("\n " + "WindowsIdentity.GetCurrent().Name = " + WindowsIdentity.GetCurrent().Name);
            buffer.Append("\n " + "Current thread.managed threadID = " + System.Threading.Thread.CurrentThread.ManagedThreadId);
            buffer.Append("\n " + "Thread.Current Context = " + System.Threading.Thread.CurrentContext.ToString());
            buffer.Append("\n " + "Current Dir = " + Environment.CurrentDirectory);
            buffer.Append("\n " + "TEMP Dir = " + Path.GetTempPath());
            buffer.Append("\n " + "UserDomain Name = " + Environment.UserDomainName);
            buffer.Append("\n " + "User Name = " + Environment.UserName);
            buffer.Append("\n " + "User Interactive = " + Environment.UserInteractive.ToString());

            buffer.Append("\n " + "Machine Env Vars : ");
            System.Collections.IDictionary dictionary = null;
            // Machine, process and user scopes are listed separately, so a variable defined in
            // several scopes appears under each.
            dictionary = System.Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine);
            foreach (object obj in dictionary.Keys)
            {
                buffer.Append(string.Format("\n\t {0} = {1} ", obj, dictionary[obj].ToString()));
            }

            buffer.Append("\n " + "Process Env Vars : ");
            dictionary = System.Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);
            foreach (object obj in dictionary.Keys)
            {
                buffer.Append(string.Format("\n\t {0} = {1} ", obj, dictionary[obj].ToString()));
            }

            buffer.Append("\n " + "User Env Vars : ");
            dictionary = System.Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
            foreach (object obj in dictionary.Keys)
            {
                buffer.Append(string.Format("\n\t {0} = {1} ", obj, dictionary[obj].ToString()));
            }

            buffer.Append("\n " + "Special Folders : ");
            // Environment.GetFolderPath returns an empty string for a folder that is missing on
            // this platform, so such entries end after the equals sign.
            buffer.Append("\n\t " + "ApplicationData = " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            buffer.Append("\n\t " + "CommonApplicationData = " + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            buffer.Append("\n\t " + "CommonProgramFiles = " + Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
            buffer.Append("\n\t " + "Cookies = " + Environment.GetFolderPath(Environment.SpecialFolder.Cookies));
            buffer.Append("\n\t " + "Desktop = " + Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            buffer.Append("\n\t " + "DesktopDirectory = " + Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            buffer.Append("\n\t " + "Favorites = " + Environment.GetFolderPath(Environment.SpecialFolder.Favorites));
            buffer.Append("\n\t " + "History = " + Environment.GetFolderPath(Environment.SpecialFolder.History));
            buffer.Append("\n\t " + "InternetCache = " + Environment.GetFolderPath(Environment.SpecialFolder.InternetCache));
            buffer.Append("\n\t " + "LocalApplicationData = " + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            buffer.Append("\n\t " + "MyComputer = " + Environment.GetFolderPath(Environment.SpecialFolder.MyComputer));
            buffer.Append("\n\t " + "MyDocuments = " + Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            buffer.Append("\n\t " + "MyMusic = " + Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
            buffer.Append("\n\t " + "MyPictures = " + Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            buffer.Append("\n\t " + "Personal = " + Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            buffer.Append("\n\t " + "ProgramFiles = " + Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            buffer.Append("\n\t " + "Programs = " + Environment.GetFolderPath(Environment.SpecialFolder.Programs));
            buffer.Append("\n\t " + "Recent = " + Environment.GetFolderPath(Environment.SpecialFolder.Recent));
            buffer.Append("\n\t " + "SendTo = " + Environment.GetFolderPath(Environment.SpecialFolder.SendTo));
            buffer.Append("\n\t " + "StartMenu = " + Environment.GetFolderPath(Environment.SpecialFolder.StartMenu));
            buffer.Append("\n\t " + "Startup = " + Environment.GetFolderPath(Environment.SpecialFolder.Startup));
            buffer.Append("\n\t " + "System = " + Environment.GetFolderPath(Environment.SpecialFolder.System));
            buffer.Append("\n\t " + "Templates = " + Environment.GetFolderPath(Environment.SpecialFolder.Templates));

            buffer.Append("\n" + "************ END ENV ***************** ");
            return buffer.ToString();
        }

        public static bool IsUnix()
        {
            // Same platform test as GetUserHome uses to choose its Unix branch.
            return (Environment.OSVersion.Platform == PlatformID.Unix) ||
                (Environment.OSVersion.Platform == PlatformID.MacOSX);
        }

        public static bool IsMonoRuntime()
        {
            try
            {
                // This overload of Type.GetType returns null when the type is absent, so false
                // normally comes from the null check; the catch turns any loading exception into
                // false as well.
                Type type = Type.GetType("Mono.Runtime");
                return (type != null);
            }
            catch (Exception)
            {
                return false;
            }
        }

    }

    /// <summary>
    /// A delegate that used to do some filtering of tasks as part of the scheduling algorithm
    /// </summary>
    /// <param name="task"></param>
    /// <returns></returns>
    public delegate bool FilterTaskDelegate(ThreadTask task);

    /// <summary>
    /// Abstract thread method delegate
    /// </summary>
    /// <param name="parameters"></param>
    public delegate void ThreadCallback(params object[] parameters);

}
