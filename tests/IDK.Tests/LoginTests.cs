/*
 * Drives the IDK login and catalog forms through reflection against a platform service that is
 * started once from the iPlat4C.xml and PlatformService.xml next to the test assembly. Each test
 * builds a form, sets its private controls and calls its private methods through Field and Call,
 * then checks the static state the login leaves in Constants, Authorization and UtilityService.
 * That state is static and the working directory is process-wide, so the constructor resets the
 * directory before every test, and a test that sets UtilityService.Partition leaves that value
 * behind. CloseDialogs runs a timer so that modal pickers and message boxes opened during a call
 * are dismissed without a user.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using iPlat4C.EnvDTE;
using iPlat4C.EnvDTE.MetaData.ManagerForm;
using iPlat4C.EnvDTE.MetaData.Util;
using Xunit;

namespace IDK.Tests
{
    /// <summary>
    /// The IDK against the platform stand-in, with the iPlat4C.xml that ships with it: project MES
    /// (partitions BGES, PART1 with one catalog, PART2 with two) and project COST.
    /// </summary>
    public class LoginTests
    {
        /// <summary>
        /// Every test makes this the current directory, because the forms are expected to find
        /// iPlat4C.xml there, as ConfigWithoutProjectsSaysSoAndStillLoads also relies on.
        /// </summary>
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Static, so the service starts once, when the class is first used, and all tests share
        /// it.
        /// </summary>
        private static readonly PlatformService.Program Service =
            PlatformService.Program.Start(Path.Combine(Folder, "iPlat4C.xml"), Path.Combine(Folder, "PlatformService.xml"));

        public LoginTests()
        {
            // Reading Service forces the static initializer to run before any form talks to the
            // platform, and a null result fails each test here.
            Assert.NotNull(Service);
            Directory.SetCurrentDirectory(Folder);
        }

        internal static T Field<T>(object form, string name)
        {
            // A wrong name gives a null FieldInfo and so a NullReferenceException, and a wrong T
            // gives an InvalidCastException.
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static object Call(object form, string name, params object[] args)
        {
            try
            {
                // The lookup is by name only, so an overloaded private method would make GetMethod
                // throw AmbiguousMatchException.
                return form.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
            }
            catch (TargetInvocationException e)
            {
                // Unwrapping the reflection wrapper lets Assert.Throws see the method's own
                // exception type and message, which MissingBgesPartitionIsReported needs.
                throw e.InnerException;
            }
        }

        private static FormLogin OpenLogin(string partition)
        {
            var form = new FormLogin();
            // Showing the form runs its load logic, which fills the combos checked next.
            form.Show();
            Assert.Equal(new object[] { "MES", "COST" }, new ArrayListOf(Field<ComboBoxEdit>(form, "comboApp").Properties.Items).Items);
            Field<ComboBoxEdit>(form, "comboPartion").EditValue = partition;
            return form;
        }

        [Fact]
        public void LoginWithOneCatalogSetsTheChoice()
        {
            // PART1 has a single catalog, so Login is expected to take it without opening the
            // picker.
            FormLogin form = OpenLogin("PART1");
            Assert.Equal(new object[] { "BGES", "PART1", "PART2" }, new ArrayListOf(Field<ComboBoxEdit>(form, "comboPartion").Properties.Items).Items);
            // The padding checks that the user name is trimmed, since LoginUserEname must come out
            // as admin.
            Field<TextBox>(form, "txtBoxUser").Text = " admin ";
            Field<TextBox>(form, "txtBoxPwd").Text = "admin123";
            // Index 1 of the layer combo is expected to map to LayerType.CUSTOMIZATION.
            Field<ComboBoxEdit>(form, "comboLayer").SelectedIndex = 1;

            Assert.True((bool)Call(form, "Login"));
            Assert.Equal("CAT1", Constants.TTACatalog);
            Assert.Equal("PRJ1", Constants.TTAProjectEname);
            Assert.Equal("MES", Constants.ProjectEname);
            Assert.Equal("STEEL", Constants.TradeEname);
            Assert.Equal(LayerType.CUSTOMIZATION, Constants.LayerType);
            Assert.Equal("admin", Authorization.LoginUserEname);
            Assert.True(UtilityService.IsMasterPartition);
            // A wrong password is expected to return false rather than throw.
            Assert.False(Authorization.Login("admin", "wrong"));

            // Changing the project refills the partition combo from that project's partitions, and
            // COST has only PART3.
            Field<ComboBoxEdit>(form, "comboApp").EditValue = "COST";
            Assert.Equal(new object[] { "PART3" }, new ArrayListOf(Field<ComboBoxEdit>(form, "comboPartion").Properties.Items).Items);
            form.Dispose();
        }

        [Fact]
        public void CatalogChoiceReturnsCatalogSlashProject()
        {
            // FormCatalog reads the current partition from this static, and the value stays set
            // for later tests.
            UtilityService.Partition = "PART2";
            // The preset value selects the matching entry on show; each entry reads partition,
            // then catalog/project, then a parenthesised label.
            var catalog = new FormCatalog { Catalog = "CAT3/PRJ3" };
            catalog.Show();
            ListBox list = Field<ListBox>(catalog, "listboxCatalog");
            Assert.Equal("PART2 -- CAT3/PRJ3（成本）", list.SelectedItem);
            list.SelectedIndex = 0;
            // The null sender and EventArgs.Empty fill the handler's signature; OK writes the
            // chosen entry back as catalog/project, without the partition prefix or the label.
            Call(catalog, "btnOK_Click", null, EventArgs.Empty);
            Assert.Equal("CAT2/PRJ2", catalog.Catalog);
            Assert.Equal(DialogResult.OK, catalog.DialogResult);
        }

        [Fact]
        public void TableSpaceRuleFollowsThePartitionsConfiguration()
        {
            FormLogin form = OpenLogin("PART2");
            // The same args array is reused for both calls, with a null second slot.
            object[] args = { "MES", null };
            Assert.True((bool)Call(form, "ReadConfig", args));
            // The rule is re-read on each call from the partition now in the combo: PART2 gives
            // Custom L2 and PART1 gives Custom L1.
            Assert.Equal(TableSpaceRule.TableSpaceNameRule_Level3_CustomL2, Constants.TableSpaceNameRule);
            Field<ComboBoxEdit>(form, "comboPartion").EditValue = "PART1";
            Assert.True((bool)Call(form, "ReadConfig", args));
            Assert.Equal(TableSpaceRule.TableSpaceNameRule_Level3_CustomL1, Constants.TableSpaceNameRule);
            // Pins the numeric value, so a renumbered enum fails here.
            Assert.Equal(2, (int)TableSpaceRule.TableSpaceNameRule_Level3_CustomL2);
            form.Dispose();
        }

        [Fact]
        public void MissingBgesPartitionIsReported()
        {
            FormLogin form = OpenLogin("PART1");
            UtilityService.Partition = "PART1";
            DataTable partitions = Field<DataSet>(form, "ds").Tables["Partition"];
            // The BGES row is deleted from the form's loaded DataSet, not from the file, so
            // GetWebProxy finds no BGES partition.
            partitions.Select("PartName='BGES'")[0].Delete();
            var error = Assert.Throws<Exception>(() => Call(form, "GetWebProxy"));
            Assert.Equal("当前版本iPlat4C.xml有误，请重新选择后再试！", error.Message);
            form.Dispose();
        }

        // Runs the action while a timer closes, unchosen, each catalog picker and message box it opens; counts the boxes.
        private static int CloseDialogs(Action action)
        {
            int boxes = 0;
            // A Windows Forms timer ticks through the UI message loop, so it still fires while a
            // modal dialog opened inside action is pumping messages.
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Each tick closes at most one window and then returns, since closing a form
                // changes Application.OpenForms while it is being enumerated.
                foreach (Form open in Application.OpenForms)
                    if (open is FormCatalog || open.GetType().Name == "MessageBoxForm")
                    {
                        // Only message boxes are counted; closing a catalog picker is not.
                        if (!(open is FormCatalog)) boxes++;
                        open.Close();
                        return;
                    }
            };
            timer.Start();
            action();
            // Stopping here keeps the timer from closing dialogs that later code opens.
            timer.Stop();
            return boxes;
        }

        [Fact]
        public void ClosingTheCatalogPickerUnchosenEndsTheLoginQuietly()
        {
            // PART2 has two catalogs, so Login opens the picker, and CloseDialogs closes it with
            // nothing chosen.
            FormLogin form = OpenLogin("PART2");
            Field<TextBox>(form, "txtBoxUser").Text = "admin";
            Field<TextBox>(form, "txtBoxPwd").Text = "admin123";
            bool loggedIn = true;
            // No message box may appear on the way out, and Login must return false.
            Assert.Equal(0, CloseDialogs(() => loggedIn = (bool)Call(form, "Login")));
            Assert.False(loggedIn);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ConfigWithoutProjectsSaysSoAndStillLoads()
        {
            // A unique temp folder holds a config that has a default name but no Configuration
            // entries.
            string dir = Path.Combine(Path.GetTempPath(), "idk-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "iPlat4C.xml"), "<ProjectConfigFile><Configurations Default=\"MES\" /></ProjectConfigFile>");
            // The next test's constructor moves the current directory back to Folder.
            Directory.SetCurrentDirectory(dir);
            var form = new FormLogin();
            // Loading is expected to show exactly one message box and still leave the layer combo
            // at index 0.
            Assert.Equal(1, CloseDialogs(form.Show));
            Assert.Equal(0, Field<ComboBoxEdit>(form, "comboLayer").SelectedIndex);
            form.Dispose();
        }

        /// <summary>
        /// Copies an IList into an array so that Assert.Equal compares the items in order rather
        /// than the collection objects.
        /// </summary>
        private class ArrayListOf
        {
            public readonly object[] Items;
            public ArrayListOf(System.Collections.IList list)
            {
                Items = new object[list.Count];
                list.CopyTo(Items, 0);
            }
        }
    }
}
