/*
 * Sets up log4net from log4net.config in the program's own folder and records the current thread
 * as EIManager.UIThread. It then builds a one-row EIInfo with ORDER_NO and QTY columns and sends
 * that same request through each EITuxedo and EIManager call form shown. Each reply goes through
 * Print. The string and byte[] overloads of CallService are shown with their raw replies, and the
 * program ends by writing one log row through Logger.DBLog.
 */
using System;
using System.IO;
using System.Threading;
using EI;

namespace EIExample
{
    /// <summary>
    /// Calls back-end services through EI as a client program does. IPLAT4C.xml beside the program
    /// names the partitions and their servers.
    /// </summary>
    class Program
    {
        static void Main()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            EIManager.UIThread = Thread.CurrentThread;

            var order = new EIInfo();
            order.AddColName("ORDER_NO");
            order.AddColName("QTY");
            order.SetColVal(1, "ORDER_NO", "A-1001");
            order.SetColVal(1, "QTY", 12);

            Print("EITuxedo.CallService(\"epesecho\")", EITuxedo.CallService("epesecho", order));
            Print("EITuxedo.EDCall", EITuxedo.EDCall(order));
            Print("EITuxedo.CallFunction(\"ECHO0001\")", EITuxedo.CallFunction("ECHO0001", order));
            Print("EITuxedo.CallFunction(\"NOSUCH01\")", EITuxedo.CallFunction("NOSUCH01", order));
            Print("EIManager.CallMasterEPService(\"epesecho\")", EIManager.Instance.CallMasterEPService("epesecho", order));
            Print("EIManager.CallService(\"MT\", \"epesecho\")", EIManager.Instance.CallService("MT", "epesecho", order));
            // An EIInfo with no columns is sent on purpose, so the request carries no EVENTID
            // value and the printed flag and message show how that call answers.
            Print("EIManager.CallService(\"epesfunctionget\") without EVENTID", EIManager.Instance.CallService("epesfunctionget", new EIInfo()));
            Console.WriteLine("string form: {0}", EIManager.Instance.CallService("epesecho", "plain text"));
            Console.WriteLine("byte[] form: {0} bytes back", EIManager.Instance.CallService("epesecho", new byte[] { 1, 2, 3 }).Length);

            Logger.DBLog("DEMO", "EIExample", "order checked", "A-1001", 12);
            Console.WriteLine("Logger.DBLog sent one row to epedlog_write");
        }

        static void Print(string call, EIInfo reply)
        {
            Console.WriteLine("{0}: flag={1} msg={2}", call, reply.sys_info.flag, reply.sys_info.msg.Trim());
            // Body cells are printed only when the flag is zero or more and the first table has at
            // least one column. An error reply, or a reply with no table data, prints just its
            // flag and message.
            if (reply.sys_info.flag >= 0 && reply.Tables.Count > 0 && reply.Tables[0].Columns.Count > 0)
                Console.WriteLine("  {0} = {1}", reply.GetColName(1, 1), reply.GetColVal(1, 1, 1));
        }
    }
}
