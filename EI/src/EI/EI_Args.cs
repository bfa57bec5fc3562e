/*
 * Holds process-wide user and machine values: userid, username and formname start as a single
 * space, machine, IP and MAC as empty strings, and the company fields as null.
 */
namespace EI
{
    /// <summary>
    /// 当前客户端的用户与机器信息，EIInfo用它填写sys_info。
    /// </summary>
    public static class EI_Args
    {
        public static string userid = " ";
        public static string username = " ";
        public static string formname = " ";
        public static string fore_machine = string.Empty;
        public static string fore_ip = string.Empty;
        public static string fore_mac = string.Empty;
        public static string company_name = null;
        public static string company_code = null;
    }
}
