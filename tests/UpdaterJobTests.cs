/*
 * Drives ZalveNo.exe end to end under Mono: each test gets a fresh temporary folder with an "app"
 * subfolder, and it builds the application files and update.zip there. Run binds a private queue,
 * starts the process in that folder, waits for it to exit, then drains the queue for this run's
 * JSON message. Start alone serves when no broker can answer, and Log reads the ZalveNo.log
 * written into the working folder. Arguments are positional: 0 returns as
 * DataBaseConfigurationName, 2 is the archive, 3 the executable, 4 the application's arguments,
 * and 6 and 7 a process name and id.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Xunit;
using Xunit.Sdk;

namespace ZalveNo.Tests
{
    /// <summary>
    /// Runs ZalveNo.exe under Mono as its users do, in a folder of the test's own, and reads what
    /// it reported from a queue bound to the configured exchange with the configured routing key.
    /// </summary>
    public class UpdaterJobTests : IDisposable
    {
        private const string PowerKeeper2 = "WelbelioWorkflowPowerKeeper2";
        private readonly string _folder;
        private readonly string _appFolder;

        public UpdaterJobTests()
        {
            // Format "N" gives 32 hex digits without dashes, so no two tests share a folder;
            // Dispose deletes it recursively with everything the run left.
            _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            _appFolder = Directory.CreateDirectory(Path.Combine(_folder, "app")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void UpdateUnpacksArchiveAndRefreshesPowerKeeper2Copies()
        {
            // The app folder holds the executable, a numbered copy and a backup with the
            // _update_old suffix. After the run, all three names must hold the new content, the
            // backup under its name without the suffix.
            var exe = AppFile(PowerKeeper2 + ".exe", "old");
            AppFile(PowerKeeper2 + "_a.exe", "old copy");
            AppFile(PowerKeeper2 + "_b.exe_update_old", "backup");
            // Three entries: a folder, a file inside it and the new executable, which is why the
            // log reports a total of 3.
            var archive = Archive("docs/", null, "docs/readme.txt", "hello", PowerKeeper2 + ".exe", "new");

            var message = Run("update", "UNUSED", archive, exe, "", "0");

            // Entries land under the app folder, keeping their paths from the archive.
            Assert.Equal("hello", File.ReadAllText(Path.Combine(_appFolder, "docs", "readme.txt")));
            Assert.Equal("new", File.ReadAllText(exe));
            Assert.Equal("new", File.ReadAllText(Path.Combine(_appFolder, PowerKeeper2 + "_a.exe")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(_appFolder, PowerKeeper2 + "_b.exe")));
            // The log line tagged [2] carries the archive path.
            Assert.Contains("[2] " + archive, Log());
            Assert.Contains("Found total of 3 files and folders", Log());
            Assert.Equal("AutoUpdate - RunUpdatedApplication", (string)message["Task"]["ProcessActionName"]);
            Assert.StartsWith("Uruchomiłem aplikacje w wersji ", (string)message["Response"]["ResponseText"]);
        }

        [Fact]
        public void RestartPassesArgumentsToApplication()
        {
            var output = Path.Combine(_folder, "args.txt");
            // The script writes its arguments to a temporary file and then renames it, so the file
            // appears whole and the poll below never reads it half-written.
            var app = AppFile("app.exe", String.Format("#!/bin/sh\necho \"$@\" > {0}.tmp && mv {0}.tmp {0}\n", output));
            // Without the execute bit the updater could not launch the script.
            Process.Start("chmod", "+x " + app).WaitForExit();

            // Argument 4 holds the application's arguments; Start quotes it, so "one two" reaches
            // the updater as a single argument.
            Run("restart", "UNUSED", Archive(), app, "one two");

            // The script may still be running after the updater exits, so this polls up to 100
            // times at 100 ms, about 10 seconds, for its output.
            for (var i = 0; i < 100 && !File.Exists(output); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("one two", File.ReadAllText(output).Trim());
        }

        [Fact]
        public void FailuresAreReportedAsErrors()
        {
            var exe = AppFile("app.exe", "app");

            AssertError("Nieprawidłowa liczba argumentów na wejściu", "few", "arguments");
            // From the app folder, ../outside.txt would resolve to the test folder itself; the
            // next line checks nothing was written there.
            AssertError("Plik ../outside.txt z archiwum leży poza folderem docelowym.",
                "outside", "UNUSED", Archive("../outside.txt", "x"), exe, "", "0");
            Assert.False(File.Exists(Path.Combine(_folder, "outside.txt")));
            // Indexes count from 0, so abc sits at index 7, where a number is required.
            AssertError("Argument nr 7 o wartości abc musi być liczbą.",
                "pid", "UNUSED", Archive(), exe, "", "0", "app", "abc");
        }

        [Fact]
        public void FailuresAreLoggedAndOldFileRestoredWhenBrokerIsUnreachable()
        {
            // This copy cannot reach the broker, so the updater can only report to its log; hence
            // Start instead of Run.
            var updater = CopyWithUnreachableBroker();
            AppFile("app.exe_update_old", "old");
            var exe = Path.Combine(_appFolder, "app.exe");

            // Even after refusing the outside entry, the updater must put app.exe_update_old back
            // as app.exe.
            Start(updater, "outside", "UNUSED", Archive("../outside.txt", "x"), exe, "", "0");
            Assert.Contains("Plik ../outside.txt z archiwum leży poza folderem docelowym.", Log());
            Assert.Equal("old", File.ReadAllText(exe));

            Start(updater, "few", "arguments");
            Assert.Contains("Nieprawidłowa liczba argumentów na wejściu", Log());
        }

        [Fact]
        public void RestoresUpdateOldWhenExecutableIsMissing()
        {
            // Only the backup exists; app.exe is missing before the run.
            AppFile("app.exe_update_old", "old");
            var exe = Path.Combine(_appFolder, "app.exe");

            Run("restore", "UNUSED", Archive(), exe, "", "0");

            Assert.Equal("old", File.ReadAllText(exe));
        }

        [Fact]
        public void WaitsForApplicationProcessByIdAndName()
        {
            // A real sleep process stands in for the application; its name and id go in as
            // arguments 6 and 7.
            using (var sleeper = Process.Start("sleep", "60"))
            {
                try
                {
                    Run("wait", "UNUSED", Archive(), AppFile("app.exe", "app"), "", "0",
                        "sleep", sleeper.Id.ToString());
                }
                finally
                {
                    // Killed in finally so sleep does not outlive a failing run.
                    sleeper.Kill();
                }
            }

            Assert.Contains("Waiting for application process to Exit...", Log());
        }

        private string AppFile(string name, string content)
        {
            var path = Path.Combine(_appFolder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Writes update.zip from pairs of entry name and content; a null content makes a folder.
        /// </summary>
        private string Archive(params string[] namesAndContents)
        {
            // Every call writes the same path, and File.Create truncates, so a later call replaces
            // the earlier archive.
            var path = Path.Combine(_folder, "update.zip");
            using (var archive = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                for (var i = 0; i < namesAndContents.Length; i += 2)
                {
                    var entry = archive.CreateEntry(namesAndContents[i]);
                    // A null content leaves the entry unopened and empty; with a name ending in
                    // "/" it reads as a folder.
                    if (namesAndContents[i + 1] != null)
                    {
                        using (var writer = new StreamWriter(entry.Open()))
                        {
                            writer.Write(namesAndContents[i + 1]);
                        }
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Copies ZalveNo.exe and its libraries into the test's folder, configured with a broker
        /// host name that does not resolve.
        /// </summary>
        private string CopyWithUnreachableBroker()
        {
            // Copies the top-level files of the test's output folder, the config included, so the
            // edit below touches only the copied ZalveNo.exe.config, not the one Run uses.
            var folder = Directory.CreateDirectory(Path.Combine(_folder, "bin")).FullName;
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            var exe = Path.Combine(folder, "ZalveNo.exe");
            var configuration = ConfigurationManager.OpenExeConfiguration(exe);
            // The .invalid top-level domain is reserved and never resolves, so every connection
            // attempt fails.
            configuration.AppSettings.Settings["HostName"].Value = "unreachable.invalid";
            configuration.Save();
            return exe;
        }

        private string Log()
        {
            // The process runs with _folder as its working directory, which is where ZalveNo.log
            // appears.
            return File.ReadAllText(Path.Combine(_folder, "ZalveNo.log"));
        }

        /// <summary>
        /// Runs the updater and returns the message that carries its config name (argument 0).
        /// </summary>
        private JObject Run(params string[] args)
        {
            // Matching argument 0 tells this run's message apart from any other published to the
            // same exchange and routing key.
            return Run(message => (string)message["DataBaseConfigurationName"] == args[0], args);
        }

        private void AssertError(string errorMessage, params string[] args)
        {
            var message = Run(m => (string)m["Response"]["ResponseErrorMessage"] == errorMessage, args);
            Assert.Equal("AutoUpdate - Error", (string)message["Task"]["ProcessActionName"]);
        }

        /// <summary>
        /// Runs the updater to its end and returns the first message it reported that isOurs
        /// accepts.
        /// </summary>
        private JObject Run(Func<JObject, bool> isOurs, params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZalveNo.exe");
            // Reads the same settings the updater reads, so the test listens where the updater
            // publishes.
            var settings = ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings;
            var factory = new ConnectionFactory()
            {
                HostName = settings["HostName"].Value,
                UserName = settings["UserName"].Value,
                Password = settings["Password"].Value,
            };
            string output;
            using (var connection = factory.CreateConnection())
            using (var channel = connection.CreateModel())
            {
                // QueueDeclare without arguments makes a server-named, exclusive, auto-deleting
                // queue, private to this connection and removed when it closes.
                var queue = channel.QueueDeclare().QueueName;
                // Binding must precede Start: the exchange drops a message that no bound queue
                // matches, so a later bind would miss it.
                channel.QueueBind(queue, settings["Exchange"].Value, settings["RoutingKey"].Value);

                output = Start(exe, args);

                BasicGetResult result;
                // With autoAck true each read removes the message; null means the queue is empty
                // and ends the loop.
                while ((result = channel.BasicGet(queue, true)) != null)
                {
                    var message = JObject.Parse(Encoding.UTF8.GetString(result.Body.ToArray()));
                    if (isOurs(message))
                    {
                        return message;
                    }
                }
            }
            throw new XunitException("No message of this run reached the queue. ZalveNo.exe printed:\n" + output);
        }

        /// <summary>
        /// Runs the updater under Mono in the test's folder to its end and returns what it printed.
        /// </summary>
        private string Start(string exe, params string[] args)
        {
            // Each argument, the executable first, is wrapped in double quotes, so an empty string
            // still counts as an argument and one with spaces stays whole.
            var arguments = String.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\""));
            var info = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = _folder };
            // MONO_IOMAP=all lets Mono resolve paths case-insensitively and with backslashes, as
            // on Windows.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps a full pipe from blocking the
                // process.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
