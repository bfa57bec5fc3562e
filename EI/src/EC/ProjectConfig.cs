/*
 * Loads IPLAT4C.xml from the directory of the assembly that holds ProjectConfig, once per process
 * and under a lock. It then picks the configuration whose Name matches the Default attribute of
 * the first Configurations row, ignoring case and surrounding spaces, and takes that
 * configuration's first Project and first Partitions rows as the current ones. UserConfig and
 * Culture report the current UI culture's name in underscore form.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EC
{
    /// <summary>
    /// 客户端的IPLAT4C.xml：EP目录（EI.dll所在目录）下的缺省配置的工程与分区。
    /// </summary>
    public class ProjectConfig
    {
        /// <summary>
        /// Created on the first Instance read; if the constructor throws, it stays null and the
        /// next read tries again.
        /// </summary>
        private static ProjectConfig instance;
        private static readonly object instanceLock = new object();
        private readonly TALSADEX.ProjectConfigFile file = new TALSADEX.ProjectConfigFile();

        public static ProjectConfig Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                        instance = new ProjectConfig();
                    return instance;
                }
            }
        }

        private ProjectConfig()
        {
            // CodeBase is a URI, so LocalPath turns it into a file-system path before the
            // directory is taken.
            EPDirectory = Path.GetDirectoryName(new Uri(typeof(ProjectConfig).Assembly.CodeBase).LocalPath);
            file.ReadXml(Path.Combine(EPDirectory, "IPLAT4C.xml"));
            // Indexing row 0 throws when the file has no Configurations element.
            string defaultName = file.Configurations[0].Default;
            TALSADEX.ProjectConfigFile.ConfigurationRow configuration = file.Configuration.Rows.Cast<TALSADEX.ProjectConfigFile.ConfigurationRow>()
                .FirstOrDefault(row => string.Equals(row.Name.Trim(), defaultName.Trim(), StringComparison.OrdinalIgnoreCase));
            if (configuration == null)
                throw new ApplicationException("Error in IPlat4C.XML");
            // First throws InvalidOperationException when the chosen configuration has no Project
            // or no Partitions child.
            CurrentProject = configuration.GetProjectRows().First();
            CurrentPartitions = configuration.GetPartitionsRows().First();
        }

        public string EPDirectory { get; private set; }

        public TALSADEX.ProjectConfigFile.PartitionsDataTable Partitions
        {
            get { return file.Partitions; }
        }

        public TALSADEX.ProjectConfigFile.PartitionsRow CurrentPartitions { get; private set; }

        public TALSADEX.ProjectConfigFile.ProjectRow CurrentProject { get; private set; }
    }

    /// <summary>
    /// 当前用户的设置。
    /// </summary>
    public class UserConfig
    {
        /// <summary>
        /// Built eagerly when the class is first used, so no lock is needed here.
        /// </summary>
        private static readonly UserConfig instance = new UserConfig();

        public static UserConfig Instance
        {
            get { return instance; }
        }

        public Culture CurrentCulture
        {
            // A new Culture is built on each read, so it follows later changes to
            // CurrentUICulture.
            get { return new Culture(CultureInfo.CurrentUICulture); }
        }
    }

    /// <summary>
    /// 界面语言，IcuCulture为其ICU写法（zh_CN）。
    /// </summary>
    public class Culture
    {
        private readonly CultureInfo culture;

        public Culture(CultureInfo culture)
        {
            this.culture = culture;
        }

        public string IcuCulture
        {
            // For example, "zh-CN" becomes "zh_CN".
            get { return culture.Name.Replace('-', '_'); }
        }
    }
}
