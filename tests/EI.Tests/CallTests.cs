/*
 * Runs EI service calls against one application server, started when the static Server field is
 * initialised, on ports 17101 and 17102 and configured from AppServer.xml in the output folder.
 * The calls go through EITuxedo, EIManager and the ATMI AppContext. Most errors come back inside
 * the returned EIInfo, as sys_info.flag -1 with a message; GetPartServer and the AppContext calls
 * throw instead. The server, EIManager.Instance and the environment variable set by tuxputenv are
 * shared, so the assembly attribute turns off parallel runs of test classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EI;
using EI.Bea.Tuxedo.ATMI;
using Xunit;
using AppContext = EI.Bea.Tuxedo.ATMI.AppContext;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EI.Tests
{
    /// <summary>
    /// Calls through the native client stand-ins to the stand-in application server, which lists
    /// partition EP (TUXEDO, a dead server on port 1 and a live one on 17101) and MT (IXTOP, 17102).
    /// </summary>
    public class CallTests
    {
        /// <summary>
        /// The file is deleted once, before the server starts, so its first line comes from this
        /// run.
        /// </summary>
        private static readonly string DbLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DbLog.txt");
        /// <summary>
        /// The static initializer runs once for the class, so every test shares one server.
        /// </summary>
        private static readonly AppServer.Program Server = StartServer();

        private static AppServer.Program StartServer()
        {
            File.Delete(DbLog);
            return AppServer.Program.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.xml"), 17101, 17102);
        }

        public CallTests()
        {
            // Reading Server makes sure its initializer, and so the server start, has run before
            // any call.
            Assert.NotNull(Server);
            EIManager.UIThread = Thread.CurrentThread;
        }

        /// <summary>
        /// Builds one block with one row and one column, ORDER_NO = A-1001; the echo service sends
        /// it back, so the same value can be read from any reply.
        /// </summary>
        private static EIInfo Order()
        {
            var info = new EIInfo();
            info.AddColName("ORDER_NO");
            info.SetColVal(1, "ORDER_NO", "A-1001");
            return info;
        }

        [Fact]
        public void ServiceCallsReachTheServerOfEachPartition()
        {
            // With no partition named, the call goes to the default partition, which is EP.
            EIInfo reply = EITuxedo.CallService("epesecho", Order());
            Assert.Equal(0, reply.sys_info.flag);
            Assert.Equal("A-1001", reply.GetColVal(1, 1, "ORDER_NO"));
            Assert.Equal("EP", EIManager.Instance.DefaultPartition);
            Assert.Equal("A-1001", EIManager.Instance.CallService("MT", "epesecho", Order()).GetColVal(1, 1, "ORDER_NO"));
            Assert.Equal("A-1001", EIManager.Instance.CallMasterEPService("epesecho", Order()).GetColVal(1, 1, "ORDER_NO"));
            // The string and byte-array overloads carry raw payloads, which come back unchanged.
            Assert.Equal("text", EITuxedo.CallService("epesecho", "text"));
            Assert.Equal(new byte[] { 1, 2, 3 }, EIManager.Instance.CallService("MT", "epesecho", new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void FailuresComeBackAsFlagMinusOne()
        {
            // epesfunctionget fails on the server, and the failure arrives as flag -1 with
            // TPESVCFAIL in msg rather than as an exception.
            EIInfo failed = EIManager.Instance.CallService("epesfunctionget", new EIInfo());
            Assert.Equal(-1, failed.sys_info.flag);
            Assert.Contains("TPESVCFAIL", failed.sys_info.msg);
            // An unlisted partition gives flag -1 and a message naming it.
            EIInfo unknown = EIManager.Instance.CallService("NOPART", "epesecho", Order());
            Assert.Equal(-1, unknown.sys_info.flag);
            Assert.Equal("unknown part name NOPART", unknown.sys_info.msg);
            // The same failing service on MT, reached through IXTOP, reports "service failed"
            // instead.
            EIInfo imtopFailed = EIManager.Instance.CallService("MT", "epesfunctionget", new EIInfo());
            Assert.Contains("service failed", imtopFailed.sys_info.msg);
        }

        [Fact]
        public void CallFunctionResolvesTheServiceFirst()
        {
            // CallFunction first looks up the service its function code maps to; ECHO0001 leads to
            // an echo.
            Assert.Equal("A-1001", EITuxedo.CallFunction("ECHO0001", Order()).GetColVal(1, 1, "ORDER_NO"));
            EIInfo unmapped = EITuxedo.CallFunction("NOSUCH01", Order());
            // A code with no mapped service gives flag -1 and a fixed message.
            Assert.Equal(-1, unmapped.sys_info.flag);
            Assert.Equal("该功能没有对应的服务。", unmapped.sys_info.msg);
            // A code with surrounding spaces returns null rather than a failed EIInfo.
            Assert.Null(EITuxedo.CallFunction(" AB ", Order()));
        }

        [Fact]
        public void DBLogWritesOneRow()
        {
            // Priority comes out as 5 although it is not passed, the int 2 is written as text, and
            // the three key slots not given stay empty.
            Logger.DBLog("CAT", "FUNC", "message", "k1", 2);
            Assert.Equal("CAT_NAME=CAT\tPRIORITY=5\tFUNC_NAME=FUNC\tMSG=message\tKEY1_VALUE=k1\tKEY2_VALUE=2\tKEY3_VALUE=\tKEY4_VALUE=\tKEY5_VALUE=",
                File.ReadAllLines(DbLog)[0]);
        }

        [Fact]
        public void ServerChoiceSkipsDeadServersInBothAddressForms()
        {
            // Each manager returns the first address whose server answers; Tuxedo addresses carry
            // a leading // and IXTOP ones do not.
            Assert.Equal("//127.0.0.1:17101", EITuxedoManager.GetPartServer(new List<string> { "//127.0.0.1:1", "//127.0.0.1:17101" }));
            Assert.Equal("127.0.0.1:17102", EIImtopManager.GetPartServer(new List<string> { "127.0.0.1:1", "127.0.0.1:17102" }));
            // When no live server is left, a plain Exception is thrown.
            Assert.Throws<Exception>(() => EITuxedoManager.GetPartServer(new List<string> { "//127.0.0.1:1" }));
        }

        [Fact]
        public void AppContextCallsWithTypedBuffers()
        {
            // tpinit takes its server address from WSNADDR, which is set here through tuxputenv.
            Utils.tuxputenv("WSNADDR=//127.0.0.1:17101");
            AppContext context = AppContext.tpinit(null);
            using (var request = new TypedString("hello"))
            {
                // reply starts as a TypedCArray; tpcall replaces it through ref with the buffer
                // the server sent back, here a TypedString.
                TypedBuffer reply = new TypedCArray(1);
                context.tpcall("echo", request, ref reply, 0);
                Assert.Equal("hello", Assert.IsType<TypedString>(reply).GetString());
                // The asynchronous call returns a positive call descriptor.
                Assert.True(context.tpacall("echo", request, 0).Descriptor > 0);
                context.tpterm();
                // After tpterm the context can no longer call, and the TPException carries error
                // number 104.
                var error = Assert.Throws<TPException>(() => context.tpcall("echo", request, ref reply, 0));
                Assert.Equal(104, error.TPErrno);
            }
            Utils.tuxputenv("WSNADDR=//127.0.0.1:1");
            // With WSNADDR pointing at the dead port, tpinit itself throws, with error number 12.
            Assert.Equal(12, Assert.Throws<TPException>(() => AppContext.tpinit(null)).TPErrno);
        }
    }
}
