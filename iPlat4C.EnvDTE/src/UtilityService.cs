/*
 * Builds GET URLs for the platform services and reads each reply as DataSet XML, returning its
 * first table. Service addresses and the login's partition, catalog and project choices live here
 * as static state. CatalogInfo caches one reply and reuses it while Partition stays the same.
 */
using System;
using System.Data;
using System.Net;

namespace iPlat4C.EnvDTE
{
    /// <summary>
    /// 平台Web服务：地址来自iPlat4C.xml，数据以DataSet XML返回。
    /// </summary>
    public static class UtilityService
    {
        private static DataTable catalogInfo;
        private static string catalogPartition;

        /// <summary>IDK服务地址（分区BGES的WebProxy）</summary>
        public static string IDKUrl { get; set; }
        /// <summary>当前分区的服务地址（该分区的WebProxy）</summary>
        public static string ProjectDevUrl { get; set; }
        public static string Partition { get; set; }
        public static string Catalog { get; set; }
        public static string TTAProjectName { get; set; }
        public static string ProjectName { get; set; }
        public static bool IsMasterPartition { get; set; }

        /// <summary>
        /// 当前分区的分类：PARTITION, TTA_CATALOG, TTA_PROJECT, DESCRIPTION, ISMASTER, PROJECT
        /// </summary>
        public static DataTable CatalogInfo
        {
            get
            {
                // Only one partition is cached. Going from A to B refetches, and going back to A
                // refetches again.
                if (catalogInfo == null || catalogPartition != Partition)
                {
                    catalogInfo = Get(IDKUrl, "CatalogInfo", "partition", Partition);
                    catalogPartition = Partition;
                }
                return catalogInfo;
            }
        }

        /// <summary>
        /// 读取服务地址下的一个DataSet XML，返回其第一个表。
        /// </summary>
        internal static DataTable Get(string baseUrl, string service, params string[] nameValues)
        {
            // A trailing slash on the base is dropped, and values are escaped while names are not.
            // For example, Login with ("user", "u 1", "password", "x") appends
            // /Login?user=u%201&password=x. A null value becomes empty. The pairs must be
            // complete, since an odd count overruns the array.
            string url = baseUrl.TrimEnd('/') + "/" + service + "?";
            for (int i = 0; i < nameValues.Length; i += 2)
                url += (i > 0 ? "&" : "") + nameValues[i] + "=" + Uri.EscapeDataString(nameValues[i + 1] ?? "");
            DataSet ds = new DataSet();
            using (WebClient client = new WebClient())
            using (System.IO.StringReader reader = new System.IO.StringReader(client.DownloadString(url)))
                ds.ReadXml(reader, XmlReadMode.ReadSchema);
            // ReadSchema takes the schema written into the reply itself. A reply holding no table
            // fails at this index.
            return ds.Tables[0];
        }
    }
}
