/*
 * Compares a client-side XML file list with the server's to decide which files an update downloads
 * or deletes. Both lists load into DataSets whose FileInfo rows hold Name and LastWriteTime.
 * GetFileInfos turns those rows into FileVersionInfo objects and, when given a Hashtable, indexes
 * them by upper-cased, trimmed name. The two-argument GetDownLoadFiles returns new or changed
 * server entries reordered by MoveConfigFileToTop, and the four-argument overload filters that
 * result by folder. GetDownLoadAndDeleteFiles adds client executables and libraries that the
 * server no longer lists, and each comparison call overwrites the two static lists with the lists
 * it just parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace Pribeto.SR.iPlat4c.ClientUpdate
{
    /// <summary>
    /// 文件相关信息类
    /// </summary>
    public class FileVersionInfo
    {
        /// <summary>
        /// 客户端指定路径及子目录下的所有文件信息
        /// </summary>
        public static IList<FileVersionInfo> ClientFileVersionInfos;

        /// <summary>
        /// 服务端指定路径及子目录下的所有文件信息
        /// </summary>
        public static IList<FileVersionInfo> ServerFileVersionInfos;

        public FileVersionInfo(string name, string lastWriteTime)
        {
            Name = name;
            LastWriteTime = lastWriteTime;
        }

        /// <summary>
        /// 文件全名称
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// 服务器中该文件最后编辑时间
        /// </summary>
        public string LastWriteTime
        {
            get;
            set;
        }

        /// <summary>
        /// 将UpdateFile文件中的CreateTime创建出来，修改UI中的表示。
        /// </summary>
        /// <param name="url">FileInfo.xml文件的url文件路径</param>
        /// <returns></returns>
        public static string CreateTime(string url)
        {
            try
            {
                DataSet ds = new DataSet();
                // DTDs are prohibited, so a document with one throws here. Like an unreachable
                // url, a missing ServerInfo table or no rows, that ends in the catch and gives an
                // empty string.
                using (XmlReader reader = XmlReader.Create(url, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                    ds.ReadXml(reader);
                // Takes column index 3 of the first ServerInfo row by position, not by column
                // name.
                return ds.Tables["ServerInfo"].Rows[0][3].ToString();
            }
            catch 
            { return string.Empty; }
        }

        /// <summary>
        /// 将数据表中的数据转换成FileVersionInfo集合对象
        /// </summary>
        /// <param name="ds">文件信息集合</param>
        /// <returns>文件信息列表</returns>
        public static IList<FileVersionInfo> GetFileInfos(DataSet ds)
        {
            return GetFileInfos(ds, null);
        }

        /// <summary>
        /// 将数据表中的数据转换成FileVersionInfo集合对象,并保存到缓存中 
        /// </summary>
        /// <param name="fileInfosDataset"></param>
        /// <returns></returns>
        public static IList<FileVersionInfo> GetFileInfos(DataSet fileInfosDataset, Hashtable fileVersionInfosCache)
        {
            // A null dataset comes from ReadClientXmlFile when the local file is missing, and the
            // null result is how callers learn there is no local list.
            if (fileInfosDataset == null)
                return null;

            IList<FileVersionInfo> fileVersionInfos = new List<FileVersionInfo>();
            // A version file whose rows were all deleted is written without its table.
            if (fileInfosDataset.Tables["FileInfo"] == null)
                return fileVersionInfos;
            foreach (DataRow dr in fileInfosDataset.Tables["FileInfo"].Rows)
            {
                FileVersionInfo fileVersionInfo = new FileVersionInfo(dr["Name"].ToString(), dr["LastWriteTime"].ToString());
                fileVersionInfos.Add(fileVersionInfo);//添加到中间表
                // The key is upper-cased and trimmed, so lookups ignore case and surrounding
                // spaces. A name repeated in one file, even one differing only in case, makes
                // Hashtable.Add throw and aborts the whole call.
                if (fileVersionInfosCache != null)
                    fileVersionInfosCache.Add(dr["Name"].ToString().ToUpper().Trim(), fileVersionInfo);//添加到缓存
            }
            return fileVersionInfos;
        }

        /// <summary>
        /// 读取本地缓存、服务器文件，过滤出差异文件并处理不需要的目录，剪切不需要更新的文件夹
        /// </summary>
        /// <param name="clientFilePath"></param>
        /// <param name="serverFileUrl"></param>
        /// <param name="folders">要处理的目录集合.为空时处理所有</param>
        /// <param name="excludeFolders">true：folders中的不更新，folder中的不更新;false:folder中的需要更新</param>
        /// <returns></returns>
        public static IList<FileVersionInfo> GetDownLoadFiles(string clientFilePath, string serverFileUrl,
            string[] folders, bool excludeFolders)
        {
            // Filtering runs on the already reordered result, so the kept entries keep their
            // relative order.
            IList<FileVersionInfo> downLoadFiles = GetDownLoadFiles(clientFilePath, serverFileUrl);
            IList<FileVersionInfo> needHandleFiles = new List<FileVersionInfo>();
            foreach (FileVersionInfo fileVersionInfo in downLoadFiles)
            {
                // A null folders array keeps every file, whatever excludeFolders is.
                if (folders != null)
                {
                    // needUpdate starts at excludeFolders and flips once per matching folder
                    // entry. With false and folders {"EP\"}, "EP\a.dll" flips to true and is kept,
                    // while "b.dll" stays false and is skipped. With true the outcome reverses,
                    // and two matching entries cancel out.
                    bool needUpdate = excludeFolders;
                    Array.ForEach(folders, delegate(string folder)
                    {
                        // Only the file name is upper-cased, so a folder entry matches only if it
                        // is written in upper case. "~~" instead matches top-level names that
                        // contain no backslash.
                        if (fileVersionInfo.Name.ToUpper().StartsWith(folder))
                            needUpdate = !needUpdate;
                        else if ((folder.Trim() == @"~~")
                            && (fileVersionInfo.Name.IndexOf(@"\") < 0))
                            needUpdate = !needUpdate;
                    });
                    if (!needUpdate)
                    {
                        continue;
                    }
                }
                needHandleFiles.Add(fileVersionInfo);
            }
            return needHandleFiles;
        }


        /// <summary>
        /// 提前插件文件和控制台文件，以确保正确性
        /// </summary>
        /// <param name="fileVersionInfos"></param>
        /// <returns></returns>
        public static IList<FileVersionInfo> MoveConfigFileToTop(IList<FileVersionInfo> fileVersionInfos)
        {
            // The list must be a List<FileVersionInfo>, because for any other IList the cast gives
            // null and FindIndex throws. The callers in this class pass lists built as List
            // instances.
            List<FileVersionInfo> listFiles = fileVersionInfos as List<FileVersionInfo>;
            // Swaps rather than shifts, so [a, b, EP\IPLAT4C.XML] becomes [EP\IPLAT4C.XML, b, a].
            // Slot 0 is filled first, then slot 1, then slot 2.
            int indexIplat4cXml = listFiles.FindIndex(x => x.Name.ToUpper() == "EP\\IPLAT4C.XML");
            if (indexIplat4cXml >= 0)
            {
                FileVersionInfo info = listFiles[indexIplat4cXml];
                listFiles[indexIplat4cXml] = listFiles[0];
                listFiles[0] = info;
            }
            int indexClientUpdate = listFiles.FindIndex(x => x.Name.ToUpper() == "PRIBETO.SR.IPLAT4C.CLIENTUPDATE.EXE.CON");
            // Index 1 exists only with two or more entries, so a lone console entry stays at 0.
            if (indexClientUpdate >= 0 && listFiles.Count > 1)
            {
                FileVersionInfo clientInfo = listFiles[indexClientUpdate];
                listFiles[indexClientUpdate] = listFiles[1];
                listFiles[1] = clientInfo;
            }

            int indexServerLauncher = listFiles.FindIndex(x => x.Name.ToUpper() == "PRIBETO.SR.IPLAT4C.LAUNCH.EXE.CON");
            // Slot 2 needs at least three entries; otherwise the launcher entry keeps its
            // position.
            if (indexServerLauncher >= 0 && listFiles.Count > 2)
            {
                FileVersionInfo info = listFiles[indexServerLauncher];
                listFiles[indexServerLauncher] = listFiles[2];
                listFiles[2] = info;
            }

            return listFiles;
        }

        /// <summary>
        /// 读取本地缓存、服务器文件，过滤出差异文件
        /// </summary>
        /// <param name="clientFilePath"></param>
        /// <param name="serverFileUrl"></param>
        /// <returns></returns>
        public static IList<FileVersionInfo> GetDownLoadFiles(string clientFilePath, string serverFileUrl)
        {
            IList<FileVersionInfo> fileVersionInfos = new List<FileVersionInfo>();

            DataSet fileInfoDsClient = new DataSet();
            // A missing local file gives null here, which leaves ClientFileVersionInfos null
            // below.
            fileInfoDsClient = ReadClientXmlFile(clientFilePath, fileInfoDsClient);

            DataSet fileInfoDsService = new DataSet();
            // Unlike a missing local file, any error reading the server list, a DTD in it
            // included, propagates to the caller.
            using (XmlReader reader = XmlReader.Create(serverFileUrl, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                fileInfoDsService.ReadXml(reader);

            Hashtable clientFileVersionInfosCache = new Hashtable();
            ClientFileVersionInfos = GetFileInfos(fileInfoDsClient, clientFileVersionInfosCache);
            // No cache is built for the server list, since only client names are looked up.
            ServerFileVersionInfos = GetFileInfos(fileInfoDsService, null);

            /*判断是否存在本地缓存*/
            if (ClientFileVersionInfos == null)
                return MoveConfigFileToTop(ServerFileVersionInfos);

            foreach (FileVersionInfo serverFileVersionInfo in ServerFileVersionInfos)
            {
                FileVersionInfo clientFileVersionInfo = (FileVersionInfo)clientFileVersionInfosCache[serverFileVersionInfo.Name.ToUpper().Trim()];
                // Timestamps are compared as plain strings, so any difference, older or newer,
                // triggers a download, and a file absent locally always does.
                if (clientFileVersionInfo == null || clientFileVersionInfo.LastWriteTime != serverFileVersionInfo.LastWriteTime)
                {
                    fileVersionInfos.Add(serverFileVersionInfo);
                }
            }
            fileVersionInfos = MoveConfigFileToTop(fileVersionInfos);
            return fileVersionInfos;
        }

        /// <summary>
        /// 读取本地缓存、服务器文件，过滤出差异文件、以及需要删除的文件。
        /// </summary>
        /// <param name="clientFilePath"></param>
        /// <param name="serverFileUrl"></param>
        /// <returns></returns>
        public static IList<FileVersionInfo> GetDownLoadAndDeleteFiles(string clientFilePath, string serverFileUrl)
        {
            // Download entries from the server list come first, followed by delete entries from
            // the client list. The items themselves do not mark which is which.
            IList<FileVersionInfo> fileVersionInfos = new List<FileVersionInfo>();

            DataSet fileInfoDsClient = new DataSet();
            fileInfoDsClient = ReadClientXmlFile(clientFilePath, fileInfoDsClient);

            DataSet fileInfoDsService = new DataSet();
            using (XmlReader reader = XmlReader.Create(serverFileUrl, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                fileInfoDsService.ReadXml(reader);

            Hashtable clientFileVersionInfosCache = new Hashtable();
            Hashtable serverFileVersionInfosCache = new Hashtable();
            ClientFileVersionInfos = GetFileInfos(fileInfoDsClient, clientFileVersionInfosCache);
            ServerFileVersionInfos = GetFileInfos(fileInfoDsService, serverFileVersionInfosCache);

            // With no local list, the server list is returned as it is: not reordered, and with no
            // delete entries.
            if (ClientFileVersionInfos == null)
                return ServerFileVersionInfos;//不存在本地缓存

            foreach (FileVersionInfo serverFileVersionInfo in ServerFileVersionInfos)
            {
                FileVersionInfo clientFileVersionInfo = (FileVersionInfo)clientFileVersionInfosCache[serverFileVersionInfo.Name.ToUpper().Trim()];
                if (clientFileVersionInfo == null || clientFileVersionInfo.LastWriteTime != serverFileVersionInfo.LastWriteTime)
                {
                    fileVersionInfos.Add(serverFileVersionInfo);
                }
            }

            foreach (FileVersionInfo clientFileVersionInfo in ClientFileVersionInfos)
            {
                // Only .EXE and .DLL names missing from the server are listed; other file types
                // stay on disk.
                if (!serverFileVersionInfosCache.Contains(clientFileVersionInfo.Name.ToUpper().Trim()))
                    if (clientFileVersionInfo.Name.ToUpper().EndsWith(".EXE") || clientFileVersionInfo.Name.ToUpper().EndsWith(".DLL"))
                        fileVersionInfos.Add(clientFileVersionInfo);
            }
            return fileVersionInfos;
        }


        /// <summary>
        /// 读取客户端的文件缓存文件
        /// </summary>
        /// <param name="clientFilePath">缓存文件路径</param>
        /// <param name="dsClientXmlFile">缓存文件数据集</param>
        /// <returns></returns>
        private static DataSet ReadClientXmlFile(string clientFilePath, DataSet dsClientXmlFile)
        {
            try
            {
                // Only FileNotFoundException becomes null. A missing directory or malformed XML
                // propagates from here.
                dsClientXmlFile.ReadXml(clientFilePath);
            }
            catch (FileNotFoundException)
            {
                dsClientXmlFile = null;
            }
            return dsClientXmlFile;
        }
    }
}
