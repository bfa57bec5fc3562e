/*
 * Builds the client's list of files to download or delete. Get reads the update server address
 * from the project configuration, checks with a short HEAD request that the server's
 * Assemblies/FileVersion.xml answers, then hands the local ClientFileVersion.xml and that server
 * file to FileVersionInfo.GetDownLoadAndDeleteFiles. ClientXmlFileDirectory, when not empty,
 * replaces the application base directory as the root for both the local version file and
 * UserConfig\iPlat4c.xml.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Pribeto.SR.iPlat4c.Configuration;
using Pribeto.SR.iPlat4c.ClientUpdate;


namespace Pribeto.SR.iPlat4c.UpdateList
{
    public class UpdateFilesList
    {
        /// <summary>
        /// Set it before the first Get; ConfigurationManager caches the project, and with it the
        /// server address, after its first load.
        /// </summary>
        public static string ClientXmlFileDirectory = "";        
        private static bool TestServerIsValid(string url)
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                // Unlike the Project probe, this one gives up after 3 seconds and follows up to 20
                // redirects; any failure returns false.
                request.Timeout = 3000;
                request.Method = "HEAD";
                request.MaximumAutomaticRedirections = 20;
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获得需要更新的文件列表
        /// </summary>
        /// <returns></returns>
        public static IList<FileVersionInfo> Get()
        {
            string WebServerUrl = GetWebServerUrl();
            string ClientFileVersionPath = GetLocalUpdatePath() + "ClientFileVersion.xml";
            // UpdateUrl is joined without a separator, so it must end with a slash for the path to
            // land under Assemblies.
            string ServerFileVersionPath = WebServerUrl + "Assemblies/FileVersion.xml";
            Console.WriteLine(ClientFileVersionPath);
            Console.WriteLine(ServerFileVersionPath);
            try
            {
                bool IsServerUrlValid = TestServerIsValid(ServerFileVersionPath);

                if (!IsServerUrlValid)
                {
                    throw new WebException("更新服务器地址无效，请检查网络或配置信息！");
                }
            }
            catch (WebException e)
            {
                // Both handlers rethrow a plain Exception with only the message, so callers never
                // receive a WebException or the inner stack trace.
                throw new Exception(e.Message);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return FileVersionInfo.GetDownLoadAndDeleteFiles(ClientFileVersionPath, ServerFileVersionPath);
        }

        private static string GetLocalUpdatePath()
        {
            string FileDirectory = ClientXmlFileDirectory == "" ? AppDomain.CurrentDomain.BaseDirectory : ClientXmlFileDirectory;
            // Adds the separator only when missing, so dir and dir\ both give dir\ and file names
            // can be appended directly.
            if (!FileDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                FileDirectory = FileDirectory + Path.DirectorySeparatorChar;
            }
            return FileDirectory;
        }

        private static string GetWebServerUrl()
        {
            string iplat4cFileDirectory = GetLocalUpdatePath();
            return ConfigurationManager.GetCurrentProject(iplat4cFileDirectory + "UserConfig\\iPlat4c.xml").UpdateUrl;
        }


    }
}
