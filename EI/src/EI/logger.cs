/*
 * Sends text messages to log4net loggers named after the calling assembly and checks the level
 * before each write. DBLog instead packs a categorized message and key values into one EIInfo row
 * and sends it to the "epedlog_write" service through EITuxedo.CallService.
 */
using System;
using System.Diagnostics;

namespace EI
{
    public static class Logger
    {
        private static string DefaultSystemLoggerName = "DEFAULT";
       

        public static void Fatal(string message)
        {
            
            // Frame 1 is the direct caller of this method. The logger name is that caller's
            // assembly module file name up to the first dot, so code in "EI.dll" logs to "EI".
            log4net.ILog logger = log4net.LogManager.GetLogger(new StackTrace().GetFrame(1).GetMethod().ReflectedType.Assembly.ManifestModule.Name.Split('.')[0]);

            if (logger.IsFatalEnabled)
            {
                logger.Fatal(message);
            }
        }
        public static void Error(string message)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(new StackTrace().GetFrame(1).GetMethod().ReflectedType.Assembly.ManifestModule.Name.Split('.')[0]);

            if (logger.IsErrorEnabled)
            {
                logger.Error(message);
            }
        }
        public static void Warn(string message)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(new StackTrace().GetFrame(1).GetMethod().ReflectedType.Assembly.ManifestModule.Name.Split('.')[0]);

            if (logger.IsWarnEnabled)
            {
                logger.Warn(message);
            }
        }
        public static void Info(string message)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(new StackTrace().GetFrame(1).GetMethod().ReflectedType.Assembly.ManifestModule.Name.Split('.')[0]);

            if (logger.IsInfoEnabled)
            {
                logger.Info(message);
            }
        }
        public static void Debug(string message)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger(new StackTrace().GetFrame(1).GetMethod().ReflectedType.Assembly.ManifestModule.Name.Split('.')[0]);
            if (logger.IsDebugEnabled)
            {
                logger.Debug(message);
            }
        }
        /// <summary>
        /// Declares nine columns and fixes PRIORITY at 5. Keys fill KEY1_VALUE onward in order, and
        /// only five key columns are declared. Each key goes through ToString, so a null key throws
        /// NullReferenceException before the service is called.
        /// </summary>
        public static void DBLog(string category, string function, string message, params Object[] keys)
        {
            EIInfo inBlk = new EIInfo();
            inBlk.AddColName("CAT_NAME");
            inBlk.AddColName("PRIORITY");
            inBlk.AddColName("FUNC_NAME");
            inBlk.AddColName("MSG");
            inBlk.AddColName("KEY1_VALUE");
            inBlk.AddColName("KEY2_VALUE");
            inBlk.AddColName("KEY3_VALUE");
            inBlk.AddColName("KEY4_VALUE");
            inBlk.AddColName("KEY5_VALUE");

            inBlk.SetColVal(1, "CAT_NAME", category);
            inBlk.SetColVal(1, "PRIORITY", 5);
            inBlk.SetColVal(1, "FUNC_NAME", function);
            inBlk.SetColVal(1, "MSG", message);
            for (int i = 0; i < keys.Length; i++)
            {
                inBlk.SetColVal(1, string.Format("KEY{0}_VALUE", i+1), keys[i].ToString());
            }
            EITuxedo.CallService("epedlog_write", inBlk);

        }
    }
}
