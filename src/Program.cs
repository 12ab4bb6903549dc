/*
 * Updates an application from a zip archive given on the command line. It first waits for the
 * application's process to exit. A BackgroundWorker then unpacks the archive into the
 * application's folder, refreshes underscore-suffixed copies of the executable for one base name,
 * and restarts the application; the outcome is reported through RabbitMQTaskService. Main blocks
 * by polling a flag that only RunWorkerCompleted clears, while the static dates and configuration
 * name are shared with the reporting methods. Whatever the outcome, Main's finally block restores
 * an "_update_old" backup if the application file is missing, then appends the collected log to
 * ZalveNo.log.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ZalveNo.RabbitMQ;

namespace ZalveNo
{
    internal class Program
    {
        /// <summary>
        /// Collects the whole run's log; it is appended to ZalveNo.log in the current directory
        /// only in Main's finally block, so it must outlive every failure path.
        /// </summary>
        public static StringBuilder _logBuilder = new StringBuilder();
        /// <summary>
        /// Each wait for the application to exit gives up after 15 seconds, and the update then
        /// proceeds whether or not the process has ended.
        /// </summary>
        private const int TimeoutWaitForProcessInMilisecond = 15000;
        /// <summary>
        /// Positional layout of the command line: 0 configuration name, 2 archive path, 3
        /// application path, 4 application arguments, 5 restart flag, 6 process name, 7 process id;
        /// index 4 onward is read only after a length check.
        /// </summary>
        private static int ArgsIndex_DataBaseConfigurationName = 0;
        private static int ArgsIndex_Archive = 2;
        private static int ArgsIndex_Application = 3;
        private static int ArgsIndex_ApplicationArguments = 4;
        private static int ArgsIndex_Restart = 5;
        private static int ArgsIndex_ProcessName = 6;
        private static int ArgsIndex_ProcessId = 7;
        /// <summary>
        /// Indexes 0 through 3 must be present; with fewer arguments Main throws straight into its
        /// outer catch.
        /// </summary>
        private static int ArgsMinCount = 4;
        /// <summary>
        /// Worker name sent with both the success and the error RabbitMQ reports.
        /// </summary>
        private static string WorkerName_PowerKeeper2 = "WelbelioWorkflowPowerKeeper2exe";
        /// <summary>
        /// Set in Main before the worker starts; an error raised before that assignment is reported
        /// with this still null.
        /// </summary>
        private static string Args_DataBaseConfigurationName;
        /// <summary>
        /// TaskDate marks the start of the run; WorkDate is reset after the waits, so the reported
        /// work start leaves out waiting time.
        /// </summary>
        private static DateTime TaskDate;
        private static DateTime WorkDate;


        public static void ConsoleOutArgs(string[] args)
        {
            foreach (var item in args)
            {
                System.Console.WriteLine(item);
            }
        }

        /// <summary>
        /// Writes a full date/time stamp and each argument with its index, e.g. "[3]
        /// C:\App\App.exe", so the log shows exactly what the run received.
        /// </summary>
        public static void LogHeader(string[] args)
        {
            _logBuilder.AppendLine(DateTime.Now.ToString("F"));
            _logBuilder.AppendLine();
            _logBuilder.AppendLine("ZalveNo started with following command line arguments.");

            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                _logBuilder.AppendLine(String.Format("[{0}] {1}", i, arg));
            }

            _logBuilder.AppendLine();
        }

        static void Main(string[] args)
        {

            try
            {
                TaskDate = DateTime.Now;
                WorkDate = DateTime.Now;

                ConsoleOutArgs(args);
                LogHeader(args);

                // The failure branch is handled by the outer catch below, so it is logged,
                // reported and still reaches the restore and log-writing steps.
                if (args.Length >= ArgsMinCount)
                {
                    Args_DataBaseConfigurationName = args[ArgsIndex_DataBaseConfigurationName];

                    // Cleared only in RunWorkerCompleted's finally block, which the polling loop
                    // after RunWorkerAsync waits on; in a console application without a
                    // synchronization context, that handler runs on a thread-pool thread, so the
                    // sleeping main thread does not block it.
                    var working = true;
                    var backgroundWorker = new BackgroundWorker()
                    {
                        WorkerReportsProgress = true,
                        WorkerSupportsCancellation = true,
                    };
                    backgroundWorker.DoWork += (o, eventArgs) =>
                    {

                        #region Waiting for application to Exit
                        // Compares each process's main module path with args[3] using exact,
                        // case-sensitive equality; reading MainModule can throw for processes this
                        // one may not inspect, and the empty catch skips them.
                        foreach (var item in Process.GetProcesses())
                        {
                            try
                            {
                                if (item.MainModule.FileName.Equals(args[ArgsIndex_Application]))
                                {
                                    _logBuilder.AppendLine("Waiting for application process to Exit...");
                                    backgroundWorker.ReportProgress(0, "Waiting for application to Exit...");
                                    item.WaitForExit(TimeoutWaitForProcessInMilisecond);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        #endregion


                        #region test for Aplication
                        // Second, optional wait by process id; "0" or a missing argument skips it,
                        // and a non-numeric id throws out of DoWork, arriving in
                        // RunWorkerCompleted as eventArgs.Error.
                        if (args.Length > ArgsIndex_ProcessId
                            && args[ArgsIndex_ProcessId] != "0")
                        {

                            var processId = 0;
                            if (!int.TryParse(args[ArgsIndex_ProcessId], out processId))
                                throw new Exception(String.Format("Argument nr {0} o wartości {1} musi być liczbą.",
                                    ArgsIndex_ProcessId, args[ArgsIndex_ProcessId]));

                            Process process = null;
                            try
                            {
                                // GetProcessById throws ArgumentException when no process has that
                                // id, leaving process null so the wait is skipped.
                                process = Process.GetProcessById(processId);
                            }
                            catch (ArgumentException)
                            {
                            }


                            if (process != null)
                            {

                                // The name check keeps a reused id from making the updater wait on
                                // an unrelated program; ProcessName carries no ".exe" extension,
                                // so args[6] must be given without one.
                                if (process.ProcessName.Equals(args[ArgsIndex_ProcessName]))
                                {
                                    _logBuilder.AppendLine("Waiting for application process to Exit...");
                                    backgroundWorker.ReportProgress(0, "Waiting for application to Exit...");
                                    process.WaitForExit(TimeoutWaitForProcessInMilisecond);
                                }
                            }
                        }

                        #endregion

                        WorkDate = DateTime.Now;
                        _logBuilder.AppendLine("BackgroundWorker started successfully.");

                        // Every extraction target and every copy handled below is resolved inside
                        // this folder.
                        var path = Path.GetDirectoryName(args[ArgsIndex_Application]);
                        // For example "WelbelioWorkflowPowerKeeper2_abc.exe" becomes
                        // "WelbelioWorkflowPowerKeeper2".
                        var fileName = getBaseFileName(Path.GetFileName(args[ArgsIndex_Application]));

                        bool replaceFile = false;

                        // Only for this base name are the underscore copies checked before
                        // extraction and overwritten after it.
                        if (fileName == "WelbelioWorkflowPowerKeeper2")
                        {
                            replaceFile = true;
                        }

                        if (replaceFile)
                        {
                            _logBuilder.AppendLine("BackgroundWorker replace files with _ .");

                            _logBuilder.AppendLine("BackgroundWorker replace files with _ checking files in use.");
                            // Throws if any copy is locked, which stops the update before any file
                            // from the archive is written.
                            CheckFile(path, fileName);
                            _logBuilder.AppendLine("BackgroundWorker replace files with _ checking files in use ok.");
                        }



                        var zip = ZipStorer.Open(args[ArgsIndex_Archive], FileAccess.Read);
                        var dir = zip.ReadCentralDir();
                        _logBuilder.AppendLine(String.Format("Found total of {0} files and folders inside the zip file.", dir.Count));

                        for (int i = 0; i < dir.Count; i++)
                        {
                            // Checked before each entry; on cancellation the archive is closed,
                            // files already extracted stay, and RunWorkerCompleted sees Cancelled.
                            if (backgroundWorker.CancellationPending)
                            {
                                eventArgs.Cancel = true;
                                zip.Close();
                                return;
                            }

                            var zfe = dir[i];
                            // GetExtractionPath throws for an entry that resolves outside the
                            // folder, ending the extraction at that entry.
                            zip.ExtractFile(zfe, GetExtractionPath(path, zfe.FilenameInZip));
                            var message = String.Format("File {0}", zfe.FilenameInZip);
                            // Integer percentage after each entry, e.g. with 3 entries 33, 66,
                            // 100; an empty archive never enters the loop, so there is no division
                            // by zero.
                            var perc = (i + 1) * 100 / dir.Count;
                            backgroundWorker.ReportProgress(perc, message);
                            _logBuilder.AppendLine(String.Format("{0} [{1}%]", message, perc));
                        }

                        zip.Close();

                        if (replaceFile)
                        {
                            _logBuilder.AppendLine("BackgroundWorker replace files with _ replace files.");
                            // Runs after extraction so the freshly extracted executable is the
                            // source copied over the underscore copies.
                            ReplaceFile(path, fileName);
                            _logBuilder.AppendLine("BackgroundWorker replace files with _ replace files ok.");
                        }
                    };
                    backgroundWorker.ProgressChanged += (o, eventArgs) =>
                    {
                        // Prints only the percentage; the file name passed as UserState is not
                        // shown.
                        System.Console.WriteLine("Progress {0}", eventArgs.ProgressPercentage);
                    };
                    backgroundWorker.RunWorkerCompleted += (o, eventArgs) =>
                        {
                            try
                            {
                                // Rethrowing sends worker failures to the catch below, where they
                                // are logged and reported like any other error.
                                if (eventArgs.Error != null)
                                {
                                    throw eventArgs.Error;
                                }
                                else
                                {
                                    if (!eventArgs.Cancelled)
                                    {
                                        System.Console.WriteLine("Finished");


                                        try
                                        {
                                            // Restarts unless args[5] is exactly "0"; with five or
                                            // fewer arguments the flag is absent and the
                                            // application is restarted.
                                            if (args.Length <= ArgsIndex_Restart
                                                || (args.Length > ArgsIndex_Restart
                                                && args[ArgsIndex_Restart] != "0"))
                                            {
                                                var p = new ProcessStartInfo(args[ArgsIndex_Application]);
                                                if (args.Length > ArgsMinCount)
                                                {
                                                    p.Arguments = args[ArgsIndex_ApplicationArguments];
                                                }


                                                _logBuilder.AppendLine();
                                                _logBuilder.AppendLine("Starting process");

                                                _logBuilder.AppendLine(args[ArgsIndex_Application]);

                                                Process.Start(p);
                                            }

                                            // Runs whether or not a restart was requested and
                                            // reads the version from the file on disk; a failure
                                            // here is not a Win32Exception, so it reaches the
                                            // outer catch and is reported as an error.
                                            LogToRabbit_SuccessfullyLaunchedTheUpdatedApplication(FileVersionInfo.GetVersionInfo(args[ArgsIndex_Application]).ProductVersion);
                                            _logBuilder.AppendLine("Successfully launched the updated application.");
                                        }
                                        catch (Win32Exception ex)
                                        {
                                            _logBuilder.AppendLine();
                                            _logBuilder.AppendLine(ex.ToString());

                                            // Native code 1223 is only logged; any other Win32
                                            // failure is rethrown to the outer catch and reported.
                                            if (ex.NativeErrorCode != 1223)
                                            {
                                                throw;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        _logBuilder.AppendLine();
                                        _logBuilder.AppendLine("eventArgs.Cancelled");
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                _logBuilder.AppendLine();
                                _logBuilder.AppendLine(ex.ToString());

                                System.Console.WriteLine(ex);
                                LogToRabbit(ex);
                            }
                            finally
                            {
                                _logBuilder.AppendLine();
                                // In finally so Main's polling loop ends on every path through
                                // this handler.
                                working = false;
                            }


                        };
                    backgroundWorker.RunWorkerAsync();

                    // Polls once a second, so Main notices completion within about a second.
                    while (working)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                else
                {
                    throw new Exception("Nieprawidłowa liczba argumentów na wejściu");
                }
            }
            catch (Exception ex)
            {
                LogToRabbit(ex);
                _logBuilder.AppendLine(ex.ToString());
                System.Console.WriteLine(ex);
              
            }
            finally
            {
                try
                {
                    // Runs on success and on failure; the try around it keeps a failed restore
                    // from stopping the log file from being written.
                    RestorOldFileIfNewOneIsMissing(args[ArgsIndex_Application]);
                }
                catch (Exception exr)
                {
                    System.Console.WriteLine(exr);

                    _logBuilder.AppendLine();
                    _logBuilder.AppendLine("RestorOldFileIfNewOneIsMissing");
                    _logBuilder.AppendLine(exr.ToString());
                }

                try
                {
                    // Appends rather than overwrites, so the log grows across runs; it goes to the
                    // current directory, not the application folder.
                    File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "ZalveNo.log"), _logBuilder.ToString());
                }
                catch (Exception ex2)
                {
                    System.Console.WriteLine(ex2);
                }


            }

        }

        /// <summary>
        /// Reports a successful update with ResponseId 1 and the version in the text; the service
        /// is closed in finally, but unlike LogToRabbit a failure is passed on to the caller.
        /// </summary>
        private static void LogToRabbit_SuccessfullyLaunchedTheUpdatedApplication(string appVersion)
        {
            RabbitMQTaskService rabbit = null;
            try
            {
                rabbit = new RabbitMQTaskService(false);

                rabbit.SendTaskExecutionMessage(new WelbelioWorkflowTaskDetails()
                {
                    ProcessActionName = "AutoUpdate - RunUpdatedApplication",
                    ProcessModuleName = "PowerKeeper2",
                    ProcessDate = TaskDate,
                    WorkerDateEnd = DateTime.Now,
                    WorkerDateStart = WorkDate,
                }
                , new WelbelioWorkflowTaskResponse()
                {
                    ResponseId = 1,
                    ResponseText = String.Format("Uruchomiłem aplikacje w wersji {0}", appVersion),
                    ResponseDate = DateTime.Now
                },
                WorkerName_PowerKeeper2,
                Args_DataBaseConfigurationName,
                null);
            }
            finally
            {
                if (rabbit != null)
                {
                    rabbit.Close();
                }
            }
        }
        /// <summary>
        /// Reports a failure with the exception's message and full text, using the same module,
        /// worker name and dates as the success report.
        /// </summary>
        private static void LogToRabbit(Exception ex)
        {
            RabbitMQTaskService rabbit = null;
            try
            {
                rabbit = new RabbitMQTaskService(false);

                rabbit.SendTaskExecutionMessage(new WelbelioWorkflowTaskDetails()
                {
                    ProcessActionName = "AutoUpdate - Error",
                    ProcessModuleName = "PowerKeeper2",
                    ProcessDate = TaskDate,
                    WorkerDateEnd = DateTime.Now,
                    WorkerDateStart = WorkDate,
                }
                , new WelbelioWorkflowTaskResponse()
                {
                    ResponseText = "Krytyczny błąd AutoUpdate",
                    ResponseErrorMessage = ex.Message,
                    ResponseErrorStacktrace = ex.ToString(),
                    ResponseDate = DateTime.Now
                },
                WorkerName_PowerKeeper2,
                Args_DataBaseConfigurationName,
                null);
            }
            catch (Exception exRabbit)
            {
                // Called from catch blocks: a failed report is only logged, so the error it
                // carries, the restore and the log file are not lost.
                _logBuilder.AppendLine(exRabbit.ToString());
            }
            finally
            {
                if (rabbit != null)
                {
                    rabbit.Close();
                }
            }
        }

        /// <summary>
        /// The backup is the full path with "_update_old" appended, e.g. "C:\App\App.exe" becomes
        /// "C:\App\App.exe_update_old"; it is moved back only when the application file is gone and
        /// the backup exists.
        /// </summary>
        private static void RestorOldFileIfNewOneIsMissing(string shouldExist)
        {
            var oldFileName = shouldExist + "_update_old";

            if (File.Exists(shouldExist))
            {
                _logBuilder.AppendLine();
                _logBuilder.AppendFormat("File exists: {0}", shouldExist);
            }


            if (!File.Exists(shouldExist) && File.Exists(oldFileName))
            {
                _logBuilder.AppendLine();
                _logBuilder.AppendLine("Restoring old file...");
                _logBuilder.AppendLine(oldFileName + " -> " + shouldExist);
                File.Move(oldFileName, shouldExist);
            }
        }

        /// <summary>
        /// Resolves an archive entry under the base folder and throws if the result escapes it,
        /// e.g. "..\x.dll" under "C:\App" resolves to "C:\x.dll" and is rejected; an empty base
        /// means the current directory.
        /// </summary>
        private static string GetExtractionPath(string baseDirectory, string entryName)
        {
            var baseFull = Path.GetFullPath(String.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator keeps the prefix test from accepting a sibling folder, e.g.
            // "C:\AppOld\f.dll" does not start with "C:\App\".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }

            var target = Path.GetFullPath(Path.Combine(baseFull, entryName));
            // An entry with a rooted path makes Combine return that path unchanged, so it fails
            // this test as well.
            if (!target.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(String.Format("Plik {0} z archiwum leży poza folderem docelowym.", entryName));
            }

            return target;
        }

        /// <summary>
        /// With an underscore and an ".exe" ending, cuts everything from the first underscore on,
        /// e.g. "App_abc.exe" gives "App"; otherwise only ".exe" is removed, e.g. "App.exe" gives
        /// "App", while "App.EXE" stays unchanged because the match is case-sensitive.
        /// </summary>
        private static string getBaseFileName(string fileName)
        {
            if (fileName.Contains("_") && fileName.EndsWith(".exe"))
            {
                var suffix = fileName.Substring(fileName.IndexOf('_'));
                return fileName.Replace(suffix, "");
            }
            else
            {
                return fileName.Replace(".exe", "");
            }
        }

        /// <summary>
        /// Opening for read/write with FileShare.None throws an IOException when another process
        /// holds the file open, which is the signal CheckFile relies on.
        /// </summary>
        private static void ThrowIfFileLocked(string fileName)
        {
            System.IO.FileInfo fi = new FileInfo(fileName);
            using (FileStream str = fi.Open(
                FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                str.Close();
            }
        }

        /// <summary>
        /// Checks every "name_*.exe" file in the folder; the first locked one throws and ends the
        /// check.
        /// </summary>
        private static void CheckFile(string path, string fileName)
        {
            var copies = Directory.GetFiles(path, String.Format("{0}_*.exe", fileName));
            foreach (var item in copies)
            {
                ThrowIfFileLocked(item);

            }
        }

        /// <summary>
        /// Copies the extracted "name.exe" over every underscore copy, then recreates the
        /// executable beside each "_update_old" backup, overwriting existing files in both cases;
        /// paths are built with a backslash.
        /// </summary>
        private static void ReplaceFile(string path, string fileName)
        {
            // On Windows "*.exe" also matches the "name_*.exe_update_old" backups; they are left alone.
            var copies = Directory.GetFiles(path, String.Format("{0}_*.exe", fileName))
                .Where(f => f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)).ToArray();
            foreach (var item in copies)
            {
                _logBuilder.AppendLine(String.Format("BackgroundWorker replace files with _ before copy {0}", String.Format(@"{0}\{1}.exe", path, fileName)));
                File.Copy(String.Format(@"{0}\{1}.exe", path, fileName), item, true);
                _logBuilder.AppendLine(String.Format("BackgroundWorker replace files with _ copy {0}", String.Format(@"{0}\{1}.exe", path, fileName)));

            }

            // The target name drops the backup suffix, e.g. "App_a.exe_update_old" gives
            // "App_a.exe".
            var backups = Directory.GetFiles(path, String.Format("{0}_*.exe_update_old", fileName));
            foreach (var item in backups)
            {
                _logBuilder.AppendLine(String.Format("BackgroundWorker replace files with _ before copy {0}", String.Format(@"{0}\{1}.exe", path, fileName)));
                File.Copy(String.Format(@"{0}\{1}.exe", path, fileName), item.Replace(".exe_update_old", ".exe"), true);
                _logBuilder.AppendLine(String.Format("BackgroundWorker replace files with _ copy {0}", String.Format(@"{0}\{1}.exe", path, fileName)));
            }
        }
    }
}
