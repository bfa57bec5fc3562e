/*
 * Tests the client-update manifest code: FileVersion writes a FileVersion.xml for a folder,
 * UpdateFilesList fetches the server manifest over HTTP, and FileVersionInfo compares two
 * manifests into download and delete lists. A manifest is a DataSet with a FileInfo table of Name
 * and LastWriteTime, which Manifest writes here from name/time pairs. Each test works in a fresh
 * temp folder from NewFolder. For UpdateFilesList, the static ClientXmlFileDirectory points at the
 * client side, and StaticServer serves a root whose Assemblies folder holds the server manifest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Pribeto.SR.iPlat4c.ClientUpdate;
using Pribeto.SR.iPlat4c.Shell.Core;
using Pribeto.SR.iPlat4c.UpdateList;
using Tests.Shared;
using Xunit;

namespace Libraries.Tests
{
    public class ManifestTests
    {
        /// <summary>
        /// The folder is not removed afterwards, and ProjectTests also uses this helper.
        /// </summary>
        internal static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// nameAndTime alternates name and time, so an odd count throws IndexOutOfRangeException on
        /// the last pair; no schema is written, so both columns read back as strings.
        /// </summary>
        private static string Manifest(string folder, string file, params string[] nameAndTime)
        {
            var table = new DataTable("FileInfo");
            table.Columns.Add("Name");
            table.Columns.Add("LastWriteTime");
            for (int i = 0; i < nameAndTime.Length; i += 2)
                table.Rows.Add(nameAndTime[i], nameAndTime[i + 1]);
            var set = new DataSet();
            set.Tables.Add(table);
            string path = Path.Combine(folder, file);
            set.WriteXml(path);
            return path;
        }

        private static string[] Names(IEnumerable<FileVersionInfo> files)
        {
            // Keeps manifest order, so the asserts also check ordering.
            return files.Select(file => file.Name).ToArray();
        }

        [Fact]
        public void CreateListsEveryFileButTheManifestItself()
        {
            string dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "a.dll"), "a");
            File.WriteAllText(Path.Combine(dir, "sub", "b.txt"), "b");
            // A FileVersion.xml inside a subfolder is expected to be listed as an ordinary file.
            File.WriteAllText(Path.Combine(dir, "sub", "FileVersion.xml"), "c");
            File.SetLastWriteTime(Path.Combine(dir, "a.dll"), new DateTime(2020, 5, 6, 7, 8, 9));

            var version = new FileVersion(dir);
            version.Create();
            // The second run finds the top-level FileVersion.xml written by the first run, and
            // that file must not appear in its own listing.
            version.Create();

            var manifest = new DataSet();
            manifest.ReadXml(Path.Combine(dir, "FileVersion.xml"));
            DataTable rows = manifest.Tables["FileInfo"];
            string sep = Path.DirectorySeparatorChar.ToString();
            // Names are relative and use the platform separator; row order is not part of the
            // contract, so the names are sorted ordinally before comparing.
            Assert.Equal(new[] { "a.dll", "sub" + sep + "FileVersion.xml", "sub" + sep + "b.txt" },
                rows.Select().Select(row => (string)row["Name"]).OrderBy(name => name, StringComparer.Ordinal).ToArray());
            // LastWriteTime is stored in local time as year to second with no separators, so the
            // time set above becomes 20200506070809.
            Assert.Equal("20200506070809", rows.Select("Name = 'a.dll'")[0]["LastWriteTime"]);
        }

        [Fact]
        public void UpdateFilesListGetListsDownloadsAndDeletesOrOneError()
        {
            string root = NewFolder();
            string assemblies = Path.Combine(root, "Assemblies");
            Directory.CreateDirectory(assemblies);
            // new.dll is missing on the client, same.dll is equal and changed.exe is newer; the
            // client also has old.dll and old.txt, which the server lacks.
            Manifest(assemblies, "FileVersion.xml", "new.dll", "2", "same.dll", "1", "changed.exe", "2");
            string client = Path.Combine(root, "client");
            Directory.CreateDirectory(Path.Combine(client, "UserConfig"));
            Manifest(client, "ClientFileVersion.xml", "same.dll", "1", "changed.exe", "1", "old.dll", "1", "old.txt", "1");

            using (var server = new StaticServer(root))
            {
                // The client config in UserConfig points the update URL at the running server.
                File.WriteAllText(Path.Combine(client, "UserConfig", "iPlat4c.xml"), ProjectTests.Config(server.Url, "DEMO"));
                UpdateFilesList.ClientXmlFileDirectory = client;
                // Downloads come first in server order, then the deletion old.dll; same.dll and
                // old.txt are not listed.
                Assert.Equal(new[] { "new.dll", "changed.exe", "old.dll" }, Names(UpdateFilesList.Get()));
            }
            // Once the server is gone, the call fails with a single Exception carrying the
            // asserted message instead of returning a partial list.
            var error = Assert.Throws<Exception>(() => UpdateFilesList.Get());
            Assert.Equal("更新服务器地址无效，请检查网络或配置信息！", error.Message);
        }

        [Fact]
        public void FolderFilterKeepsOrDropsFoldersAndTopFiles()
        {
            string dir = NewFolder();
            string server = Manifest(dir, "server.xml", "EP\\a.dll", "1", "top.dll", "1", "Other\\b.dll", "1");
            // The client manifest does not exist, so every server file is a candidate.
            string client = Path.Combine(dir, "missing.xml");

            // With a null folder list, nothing is filtered.
            Assert.Equal(new[] { "EP\\a.dll", "top.dll", "Other\\b.dll" }, Names(FileVersionInfo.GetDownLoadFiles(client, server, null, true)));
            // With false, the list keeps only the named folders, matched case-insensitively.
            Assert.Equal(new[] { "EP\\a.dll" }, Names(FileVersionInfo.GetDownLoadFiles(client, server, new[] { "ep\\" }, false)));
            // With true, the list drops the named folders and keeps top-level files and other
            // folders.
            Assert.Equal(new[] { "top.dll", "Other\\b.dll" }, Names(FileVersionInfo.GetDownLoadFiles(client, server, new[] { "EP\\" }, true)));
            // With false, adding ~~ also keeps the top-level files.
            Assert.Equal(new[] { "EP\\a.dll", "top.dll" }, Names(FileVersionInfo.GetDownLoadFiles(client, server, new[] { "EP\\", "~~" }, false)));
        }

        [Fact]
        public void ConfigFilesMoveToTheTopInOrder()
        {
            var files = new List<FileVersionInfo>();
            foreach (string name in new[] { "a.dll", "b.dll", "Pribeto.SR.iPlat4c.Launch.exe.con", "Pribeto.SR.iPlat4c.ClientUpdate.exe.con", "ep\\iplat4c.xml" })
                files.Add(new FileVersionInfo(name, "1"));
            // Swaps, not shifts: each config file trades places with what stood in its slot.
            Assert.Equal(new[] { "ep\\iplat4c.xml", "Pribeto.SR.iPlat4c.ClientUpdate.exe.con", "Pribeto.SR.iPlat4c.Launch.exe.con", "b.dll", "a.dll" },
                Names(FileVersionInfo.MoveConfigFileToTop(files)));
            // With no local version file every server file is listed, config files first.
            string dir = NewFolder();
            string server = Manifest(dir, "server.xml", "a.dll", "1", "ep\\iplat4c.xml", "1");
            Assert.Equal(new[] { "ep\\iplat4c.xml", "a.dll" }, Names(FileVersionInfo.GetDownLoadFiles(Path.Combine(dir, "missing.xml"), server)));
        }

        [Fact]
        public void NamesLeavingTheClientFolderAreDropped()
        {
            string dir = NewFolder();
            // Names with a .. segment, even one padded with spaces, and drive or rooted paths are
            // dropped; .\here.dll stays because it resolves inside the folder.
            string server = Manifest(dir, "server.xml", "ok\\a.dll", "1", "..\\up.dll", "1", "x\\ .. \\y.dll", "1", "C:\\abs.dll", "1", "/root.dll", "1", ".\\here.dll", "1");
            string client = Manifest(dir, "client.xml", "..\\gone.dll", "1", "gone.dll", "1");
            // gone.dll exists only on the client, so it follows the downloads as a deletion, while
            // ..\gone.dll is dropped.
            Assert.Equal(new[] { "ok\\a.dll", ".\\here.dll", "gone.dll" }, Names(FileVersionInfo.GetDownLoadAndDeleteFiles(client, server)));
        }
    }
}
