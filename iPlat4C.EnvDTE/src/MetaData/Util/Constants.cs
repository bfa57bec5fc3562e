/*
 * Holds the enums and the static, process-wide settings that are filled in after login: database
 * kind, layer, trade, project, catalog and tablespace rule. GetConfigInfo and Authorization.Login
 * both query platform services through UtilityService.Get. Utility.Dencrypt decodes stored
 * configuration values.
 */
using System.Data;

namespace iPlat4C.EnvDTE.MetaData.Util
{
    public enum ConfigType
    {
        /// <summary>分区的连接与元数据配置</summary>
        TTAConnectInfo
    }

    public enum DatabaseKind
    {
        ORACLE
    }

    public enum LayerType
    {
        PRODUCTION,
        CUSTOMIZATION,
        USER,
        /// <summary>发布临时层</summary>
        TTAReleDTemp
    }

    /// <summary>
    /// 表空间命名规则：0 解析，1 自定义一级，2 自定义二级
    /// </summary>
    public enum TableSpaceRule
    {
        TableSpaceNameRule_Level3_Parsing = 0,
        TableSpaceNameRule_Level3_CustomL1 = 1,
        TableSpaceNameRule_Level3_CustomL2 = 2
    }

    /// <summary>
    /// 登录后的全局设置
    /// </summary>
    public static class Constants
    {
        public static DatabaseKind DataBaseType { get; set; }
        public static LayerType LayerType { get; set; }
        public static string TradeEname { get; set; }
        public static string ProjectEname { get; set; }
        public static string TTACatalog { get; set; }
        public static string TTAProjectEname { get; set; }
        public static TableSpaceRule TableSpaceNameRule { get; set; }

        /// <summary>
        /// 分区的配置：CONFIG, CONFIG_CATEGORY, CONFIG_CODE, CONFIG_VALUE（加密存放）
        /// </summary>
        public static DataTable GetConfigInfo(ConfigType type, string partition)
        {
            // Sends the enum's name, such as TTAConnectInfo, together with the partition to the
            // ConfigInfo service at ProjectDevUrl.
            return UtilityService.Get(UtilityService.ProjectDevUrl, "ConfigInfo", "type", type.ToString(), "partition", partition);
        }
    }

    public static class Utility
    {
        /// <summary>
        /// 还原平台存放配置值的形式（UTF-8文本的Base64）。
        /// </summary>
        public static string Dencrypt(string value)
        {
            // This is Base64 decoding to UTF-8 text only. Input that is not valid Base64 throws
            // FormatException, and null throws ArgumentNullException.
            return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(value));
        }
    }

    /// <summary>
    /// 技术平台的用户验证
    /// </summary>
    public static class Authorization
    {
        public static string LoginLayerType { get; set; }
        public static string LoginUserEname { get; set; }

        public static bool Login(string user, string password)
        {
            DataTable result = UtilityService.Get(UtilityService.IDKUrl, "Login", "user", user, "password", password, "layer", LoginLayerType);
            // Login succeeds only when exactly one row comes back and its RESULT reads "1". Zero
            // or several rows give false. LoginLayerType is sent as the layer, so it should be set
            // first.
            return result.Rows.Count == 1 && result.Rows[0]["RESULT"].ToString() == "1";
        }
    }
}
