/*
 * Static shortcuts that forward service calls to the EIManager singleton's default partition.
 * CallFunction first asks the "epesfunctionget" service which service serves a function name, then
 * calls that service with the caller's blocks.
 */
using System;

namespace EI
{
    public class EITuxedo
    {
        public static bool _bInitialized = false;
        public static System.Threading.Mutex _mutexSinglton=new System.Threading.Mutex();
        #region Tuxedo New Interface - EI_API -//[拟废弃]
        /// <summary>
        /// Both wrappers send the blocks to a fixed service name on the default partition.
        /// </summary>
        public static EIInfo EDCall(EIInfo i_blks)
        {
            return CallService("edcall", i_blks);            
        }
        public static EIInfo EPEDCall(EIInfo i_blks)
        {
            return CallService("epedcall", i_blks);
        }
        /// <summary>
        /// Returns the int from EIManager.CallServiceAsync unchanged; errors propagate.
        /// </summary>
        public static int ACallService(string svc_name, EIInfo i_blks)
        {            
            return EI.EIManager.Instance.CallServiceAsync(svc_name, i_blks);
        }
        public static EIInfo CallService(string svc_name, EIInfo i_blks)
        {            
            return EI.EIManager.Instance.CallService(svc_name, i_blks);
        }
        #endregion

        #region Tuxedo Old Interface - Call functions
        /// <summary>
        /// Call the Function Entrance(Just for Old Hardcoded Java Client).
        /// </summary>
        /// <param name="function_name"></param>
        /// <param name="i_blks"></param>
        /// <returns></returns>
        public static EIInfo CallFunction(string function_name, EIInfo i_blks)
        {
            // A name shorter than 4 characters after trimming, such as " AB ", gets null without
            // any service call, so callers must handle null as well as flag -1.
            if (function_name.Trim().Length < 4)
            {
                Console.WriteLine("输入的功能名称[" + function_name + "]有误，请重新输入！");
                return null;
            }

            // The lookup request carries the trimmed name in an EVENTID column of the first table.
            EIInfo OutBlk = new EIInfo ();
            OutBlk.Tables[0].Columns.Add("EVENTID", typeof(string));
            OutBlk.Tables[0].Rows.Add(new object[] { function_name.Trim() });
            OutBlk = CallService("epesfunctionget", OutBlk);

            // A failed lookup returns the lookup's own result, with its flag and message.
            if (OutBlk.sys_info.flag < 0)
            {
                Console.WriteLine("不能获取到Function1对应的service信息！");
                return OutBlk;
            }

            // The service name is the first cell of the first reply table.
            string Svc_Name = ((string)OutBlk.Tables[0].Rows[0][0]);

            // A reply of "NULL" in any letter case, or one shorter than 4 characters, becomes flag
            // -1 with a fixed message.
            if (Svc_Name.Trim().ToUpper() == "NULL" || Svc_Name.Trim().Length < 4)
            {
                OutBlk.sys_info.flag = -1;
                OutBlk.sys_info.msg = TALSADEX.EPEI.EPEIC0000003;
                Console.WriteLine(OutBlk.sys_info.msg);
                return OutBlk;
            }

            // The caller's blocks go to the resolved service on the default partition.
            OutBlk = CallService(Svc_Name.Trim(), i_blks);

            return OutBlk;
        }
        #endregion        

        #region [Obsolete]

        /// <summary>
        /// Text and byte overloads that also target the default partition.
        /// </summary>
        public static string CallService(string svc_name, string w)
        {
            return EI.EIManager.Instance.CallService(svc_name, w);
        }
        public static byte[] CallService(string svc_name, byte[] w)
        {
            return EIManager.Instance.CallService(svc_name, w);
        }
        #endregion
    }
}
