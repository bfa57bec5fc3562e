/*
 * Checks the client updater end to end, and its command-line parsing. The first test serves a
 * folder over HTTP with StaticServer and passes its URL and a client folder through
 * Program.ReadArgs before a Main window is created. That window runs on its own STA thread and is
 * expected to close by itself. The test then inspects the client folder and its
 * ClientFileVersion.xml, and edits that file through ClientVersionFile. The second test feeds
 * CommandLine several switch forms and checks both how it splits them and what ReadArgs stores in
 * the static Args.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Pribeto.SR.iPlat4c.ClientUpdate;
using Pribeto.SR.iPlat4c.ClientVersion;
using Pribeto.SR.iPlat4c.Shell.Core;
using Tests.Shared;
using Xunit;

namespace ClientUpdate.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Each call gives a new empty folder under the temp path, named from a GUID in 32-digit
        /// form, so runs do not share files; nothing removes it afterwards.
        /// </summary>
        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cu-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void MainDownloadsChangedFilesRecordsThemAndDeletesStaleDlls()
        {
            string root = NewFolder();
            string assemblies = Path.Combine(root, "srv", "Assemblies");
            Directory.CreateDirectory(Path.Combine(assemblies, "sub"));
            File.WriteAllText(Path.Combine(assemblies, "a.dll"), "a");
            File.WriteAllText(Path.Combine(assemblies, "sub", "b.txt"), "b");
            File.WriteAllText(Path.Combine(assemblies, "app.exe.con"), "c");
            Directory.CreateDirectory(Path.Combine(assemblies, "blocked"));
            File.WriteAllText(Path.Combine(assemblies, "blocked", "d.txt"), "d");
            // Create runs only once the server tree is complete, after every server file has been
            // written.
            new FileVersion(assemblies).Create();
            string client = Path.Combine(root, "client");
            Directory.CreateDirectory(client);
            File.WriteAllText(Path.Combine(client, "stale.dll"), "old");
            // A version file whose entries were all deleted, and a file where a download's folder must go.
            File.WriteAllText(Path.Combine(client, "ClientFileVersion.xml"), "<NewDataSet />");
            File.WriteAllText(Path.Combine(client, "blocked"), "file");

            using (var server = new StaticServer(Path.Combine(root, "srv")))
            {
                // ReadArgs must succeed before Main is built, because it stores the server URL and
                // client path in the static Args.
                Assert.True(Program.ReadArgs(new CommandLine(new[] { "/ServerUrl:" + server.Url, "/ClientPath:" + client })));
                // Application.Run blocks until the Main form closes, so the thread ending shows
                // the update finished; WinForms needs the single-threaded apartment set before
                // Start.
                var thread = new Thread(() => Application.Run(new Main()));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // Join returns false if the window is still open after 60 seconds, so the test
                // fails instead of hanging.
                Assert.True(thread.Join(60000), "the update window did not close");
            }

            Assert.Equal("a", File.ReadAllText(Path.Combine(client, "a.dll")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(client, "sub", "b.txt")));
            // The server's app.exe.con arrives on the client as app.exe.config.
            Assert.Equal("c", File.ReadAllText(Path.Combine(client, "app.exe.config")));
            Assert.False(File.Exists(Path.Combine(client, "stale.dll")));
            var recorded = new DataSet();
            recorded.ReadXml(Path.Combine(client, "ClientFileVersion.xml"));
            // There are three rows for four served files: the one under blocked, whose folder path
            // is a file on the client, is the one expected to be missing.
            Assert.Equal(3, recorded.Tables["FileInfo"].Rows.Count);

            // ClientVersionFile: an update of a recorded name replaces its time, a delete removes it.
            var versionFile = ClientVersionFile.GetClientVersionFile(Path.Combine(client, "ClientFileVersion.xml"));
            versionFile.Update("a.dll", "1");
            // The record keeps the server's name app.exe.con, so that is the name deleted, and
            // three rows become two.
            versionFile.Delete("app.exe.con");
            recorded = new DataSet();
            recorded.ReadXml(Path.Combine(client, "ClientFileVersion.xml"));
            Assert.Equal(2, recorded.Tables["FileInfo"].Rows.Count);
            Assert.Equal("1", recorded.Tables["FileInfo"].Select("Name = 'a.dll'")[0]["LastWriteTime"]);
        }

        [Fact]
        public void CommandLineSplitsArgumentsSwitchesValuesAndHelp()
        {
            // Four forms on one line: a bare word, a /Name:value switch, a -Name switch without a
            // value, and a value holding a comma.
            var line = new CommandLine(new[] { "plain", "/ServerUrl:http://h:1/x", "-RunInBehind", "/Folders:ep\\,~~" });
            Assert.Equal(new[] { "plain" }, line.Arguments);
            // Option lookup ignores case, so ServerUrl is found as serverurl.
            Assert.Equal("http://h:1/x", line.Options["serverurl"]);
            // A switch without a colon has an empty-string value, which ReadArgs takes as the flag
            // being set.
            Assert.Equal(string.Empty, line.Options["RunInBehind"]);
            Assert.False(line.ShowHelp);
            Assert.True(Program.ReadArgs(line));
            // ReadArgs appends the missing trailing slash to the server URL.
            Assert.Equal("http://h:1/x/", Args.ServerUrl);
            // Folders is split at the comma and each part is upper-cased, so ep\ becomes EP\.
            Assert.Equal(new[] { "EP\\", "~~" }, Args.Folders);
            Assert.True(Args.RunInBehind);
            // StartEH is not given here and stays false.
            Assert.False(Args.StartEH);

            Assert.True(new CommandLine(new[] { "/?" }).ShowHelp);
            // ReadArgs also returns false for /HELP.
            Assert.False(Program.ReadArgs(new CommandLine(new[] { "/HELP" })));
        }
    }
}
