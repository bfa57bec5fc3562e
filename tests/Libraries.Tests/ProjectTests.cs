/*
 * Tests Project, which reads an IPLAT4C.xml, selects the configuration named by Default and
 * resolves its update URL. Config builds a minimal file with one DEMO configuration, and Write
 * saves it into a fresh temp folder. When UPDATEURL holds several semicolon-separated URLs, the
 * tests expect Project to take the first one that answers, remember it in UserConfig/UpdateUrl.eff
 * under the base directory, and try that remembered URL first next time. Both tests change
 * process-wide state: that file and the thread culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Pribeto.SR.iPlat4c.Configuration;
using Tests.Shared;
using Xunit;

namespace Libraries.Tests
{
    public class ProjectTests
    {
        internal static string Config(string updateUrl, string defaultName)
        {
            // defaultName goes into the Default attribute unescaped, and only DEMO exists, so any
            // other name tests a missing default.
            return "<ProjectConfigFile><Configurations Default=\"" + defaultName + "\"><Configuration Name=\"DEMO\">"
                + "<Project UPDATEURL=\"" + updateUrl + "\" HELPURL=\"http://help/\" DESKTOPLINKNAME=\"Demo\" />"
                + "<Cultures><Culture Name=\"zh-CN\" ProjectFullName=\"演示\" /></Cultures>"
                + "</Configuration></Configurations></ProjectConfigFile>";
        }

        private static string Write(string content)
        {
            string path = Path.Combine(ManifestTests.NewFolder(), "IPLAT4C.xml");
            File.WriteAllText(path, content);
            return path;
        }

        private static readonly string Remembered = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserConfig", "UpdateUrl.eff");

        [Fact]
        public void SeveralUrlsKeepTheFirstLiveOneAndReuseIt()
        {
            using (var live = new StaticServer(ManifestTests.NewFolder()))
            {
                File.Delete(Remembered);
                string dead = "http://127.0.0.1:1/";
                // The dead URL is skipped, the live one is returned and it is written to the
                // remembered file.
                Assert.Equal(live.Url, new Project(Write(Config(dead + ";" + live.Url, "DEMO"))).UpdateUrl);
                Assert.Equal(live.Url, File.ReadAllLines(Remembered)[0]);

                // None of the configured URLs answers, but the remembered live one is still
                // returned.
                Assert.Equal(live.Url, new Project(Write(Config(dead + ";http://127.0.0.1:2/", "DEMO"))).UpdateUrl);

                File.WriteAllText(Remembered, dead);
                // A dead remembered URL is passed over for the first configured URL that answers,
                // and it is then overwritten.
                Assert.Equal(live.Url, new Project(Write(Config("http://127.0.0.1:2/;" + live.Url, "DEMO"))).UpdateUrl);
                Assert.Equal(live.Url, File.ReadAllLines(Remembered)[0]);
            }
            File.Delete(Remembered);
            // No configured URL answers and nothing is remembered, so construction throws.
            var none = Assert.Throws<ApplicationException>(() => new Project(Write(Config("http://127.0.0.1:1/;http://127.0.0.1:2/", "DEMO"))));
            Assert.Equal("IPlat4C.xml文件中未能读取到有效更新地址。", none.Message);
            File.WriteAllText(Remembered, "http://127.0.0.1:3/");
            // A remembered URL that also fails to answer does not prevent the exception.
            Assert.Throws<ApplicationException>(() => new Project(Write(Config("http://127.0.0.1:1/;http://127.0.0.1:2/", "DEMO"))));
            // A single configured URL is kept even though nothing answers there, both at
            // construction and after ReGetEffectiveUpdateUrl.
            var single = new Project(Write(Config("http://u/", "DEMO")));
            single.ReGetEffectiveUpdateUrl();
            Assert.Equal("http://u/", single.UpdateUrl);
        }

        [Fact]
        public void CultureNameOverridesTheLinkNameAndDefaultMustExist()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                // Lower-case demo still finds DEMO, and under zh-CN the matching Culture entry
                // supplies the full name.
                var chinese = new Project(Write(Config("http://u/", "demo")));
                Assert.Equal("演示", chinese.ProjectFullName);
                Assert.Equal("http://help/", chinese.HelpUrl);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                // With no matching culture, DESKTOPLINKNAME serves as the full name.
                Assert.Equal("Demo", new Project(Write(Config("http://u/", "DEMO"))).ProjectFullName);
                // XML comments placed before Configuration and Culture elements must be skipped
                // when the child nodes are walked.
                string commented = Config("http://u/", "DEMO").Replace("<Configuration ", "<!-- c --><Configuration ").Replace("<Culture ", "<!-- c --><Culture ");
                Assert.Equal("Demo", new Project(Write(commented)).ProjectFullName);
            }
            finally
            {
                // The culture is process-visible thread state, so it is restored even when an
                // assert fails.
                Thread.CurrentThread.CurrentCulture = saved;
            }
            // A Default naming no configuration fails construction.
            var error = Assert.Throws<ApplicationException>(() => new Project(Write(Config("http://u/", "OTHER"))));
            Assert.Equal("Error in IPlat4C.XML", error.Message);
        }
    }
}
