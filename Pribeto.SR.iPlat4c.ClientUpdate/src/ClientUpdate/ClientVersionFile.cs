/*
 * Keeps a saved list of file names and their last-write-time strings in a DataSet that is loaded
 * from one XML file and saved back to it. The single instance is created on the first
 * GetClientVersionFile call. That call reads the file if it exists, makes sure a FileInfo table
 * exists, and keys the table on Name. Update and Delete then edit that table and rewrite the whole
 * file at once. The file name and the DataSet are static, so every caller shares one table.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;

namespace Pribeto.SR.iPlat4c.ClientUpdate
{
    public class ClientVersionFile
    {
        private static ClientVersionFile clientVersionFile;
        private static string clientVersionFileName;
        private static DataSet clientVersion;

        private ClientVersionFile()
        { 
            
        }

        /// <summary>
        /// Later calls return the first instance and ignore fileName, so the first caller decides
        /// which XML file is used.
        /// </summary>
        public static ClientVersionFile GetClientVersionFile(string fileName)
        {
            if (clientVersionFile == null)
            {
                clientVersionFile = new ClientVersionFile(fileName); 
            }
            return clientVersionFile;                  
        }

        private ClientVersionFile(string fileName)
        {
            clientVersionFileName = fileName;
            clientVersion = new DataSet();
            FileInfo clientVersionFileInfo = new FileInfo(clientVersionFileName);
            if (clientVersionFileInfo.Exists)
                clientVersion.ReadXml(clientVersionFileName);
            // A missing file, or one that yields no tables, gets a new empty FileInfo table with
            // Name and LastWriteTime columns.
            if (clientVersion.Tables.Count == 0)
            {
                clientVersion.Tables.Add(CreateTable());
            }
            // Rows.Find in Update and Delete needs this primary key, and the key also makes Add
            // fail for a second row with an existing Name.
            clientVersion.Tables[0].PrimaryKey = new DataColumn[] { clientVersion.Tables[0].Columns["Name"] };
        }

        private DataTable CreateTable()
        {
            DataTable fileInfoTable = new DataTable("FileInfo");
            fileInfoTable.Columns.Add("Name", typeof(string));
            fileInfoTable.Columns.Add("LastWriteTime", typeof(string));
            return fileInfoTable;
        }

        public void Update(string name,string lastWriteTime)
        {
            // Only the first table is edited and saved; the table at index 1, if the loaded XML
            // produced one, is dropped before saving.
            if (clientVersion.Tables.Count > 1)
            {
                clientVersion.Tables.Remove(clientVersion.Tables[1]);
            }
            DataRow drFind = clientVersion.Tables[0].Rows.Find(name);
           
            // A known name has its LastWriteTime changed in place; an unknown name gets a new row,
            // filled by column position 0 and 1.
            if (drFind == null)
            {
                DataRow drAdd = clientVersion.Tables[0].NewRow();
                drAdd[0] = name;
                drAdd[1] = lastWriteTime;
                clientVersion.Tables[0].Rows.Add(drAdd);
            }
            else
            {
                drFind["LastWriteTime"] =lastWriteTime; 
            }
            WriteXmlToFile(clientVersion);
        }

        public void Delete(string name)
        {
            if (clientVersion.Tables.Count > 1)
            {
                clientVersion.Tables.Remove(clientVersion.Tables[1]);
            }
            DataRow drFind = clientVersion.Tables[0].Rows.Find(name);
            if (drFind != null)
            {
                // Delete only marks the row as deleted, and WriteXml writes current rows, so the
                // name disappears from the saved file.
                drFind.Delete();
            }
            WriteXmlToFile(clientVersion);
        }

        private void WriteXmlToFile(DataSet thisDataSet)
        {
            if (thisDataSet != null)
            {
                // create a writer and open the file
                using (FileStream fs = new FileStream(clientVersionFileName, FileMode.Create))
                {
                    // FileMode.Create truncates any existing file, so each save replaces the whole
                    // file with the current table written as UTF-8 XML.
                    System.Xml.XmlTextWriter w = new System.Xml.XmlTextWriter(fs, System.Text.Encoding.UTF8);

                    // write the dataset data to disk
                    thisDataSet.WriteXml(w);
                    w.Close();
                }
            }
        }
    }
}
