/*
 * Walks the directory tree under the base directory and writes each file's path and last write
 * time to FileVersion.xml in that directory. Create starts a fresh table in the shared table
 * field, GetFileVersion fills it recursively, and WriteXmlToFile saves it as XML.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Diagnostics;

namespace Pribeto.SR.iPlat4c.Shell.Core
{
	public class FileVersion
	{
        private DataTable table;
        private string baseDirectory;
        
		public FileVersion()
		{
            BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
		}

        public FileVersion(String path)
        {
            BaseDirectory = path;
        }

        private void GetFileVersion(DirectoryInfo info)
        {
            if (table == null)
                table = CreateTable();
            foreach (FileInfo fi in info.GetFiles())
            {
                string strfileName = fi.FullName;
                // Cutting off the base directory's length gives a path relative to it. For
                // example, base "C:\app\" and file "C:\app\bin\a.dll" give "bin\a.dll".
                strfileName = strfileName.Substring(BaseDirectory.Length);
                // Only the root-level output file is skipped, because a copy in a subfolder has
                // the relative path "sub\FileVersion.xml".
                if (strfileName == "FileVersion.xml")
                {
                    continue;
                }
                FileVersionInfo versionInfo;
                versionInfo = FileVersionInfo.GetVersionInfo(fi.FullName);
                DataRow dr = table.NewRow();
                dr[0] = strfileName;
                // The fourteen-digit local timestamp sorts the same way as the times it records.
                dr[1] = fi.LastWriteTime.ToString("yyyyMMddHHmmss");
                table.Rows.Add(dr);

            }
            foreach (DirectoryInfo subDirectory in info.GetDirectories())
            {
                GetFileVersion(subDirectory);
            }
        }

        private DataTable CreateTable()
        {
            // DataSet.WriteXml names each row element after this table ("FileInfo") and each child
            // element after a column.
            DataTable tmpTable = new DataTable("FileInfo");
            tmpTable.Columns.Add("Name", System.Type.GetType("System.String"));
            tmpTable.Columns.Add("LastWriteTime", System.Type.GetType("System.String"));

            return tmpTable;
        }

        public string BaseDirectory
        {
            get
            {
                return baseDirectory;
            }
            set
            {
                baseDirectory = value;
                // A trailing separator is added, so "C:\app" becomes "C:\app\". The relative-path
                // cut and the XML file path both depend on it.
                if (!BaseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDirectory = baseDirectory + Path.DirectorySeparatorChar.ToString();
            }
        }

        public void Create() //产生FileVersion.xml文件
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(BaseDirectory);
            // A new table is made on every call so that repeated calls do not pile up old rows.
            table = CreateTable();
            GetFileVersion(directoryInfo);
            DataSet thisDataSet = new DataSet();
            thisDataSet.Tables.Add(table);
            this.WriteXmlToFile(thisDataSet);
        }
        
        private void WriteXmlToFile(DataSet thisDataSet)
        {
            if (thisDataSet == null)
                return;
            string xmlPath = BaseDirectory + "FileVersion.xml";
            // FileMode.Create overwrites any existing file.
            FileStream stream = new FileStream(xmlPath, FileMode.Create);
            XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
            thisDataSet.WriteXml(writer);
            writer.Close();
        }
	}
}
