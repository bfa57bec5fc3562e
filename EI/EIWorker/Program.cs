using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace EI
{
    /// <summary>
    /// EIWorker.exe parentProcessId bossUuid workerGuid
    /// Runs the service calls that EIManager makes off its UI thread: hosts IWorker at
    /// net.pipe://localhost/{workerGuid}/Proxy, tells the boss through IRoad.InformWorkStarted,
    /// and ends on Shutdown or when the parent process ends.
    /// </summary>
    static class Program
    {
        internal static readonly ManualResetEvent Stop = new ManualResetEvent(false);

        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("EIWorker.exe parentProcessId bossUuid workerGuid");
                return 1;
            }
            int parent = int.Parse(args[0]);
            // Set before the first EIManager.Instance, so Initialize opens the boss's shared memory and mutex.
            EIManager._workProcess = true;
            EIManager._uuidBoss = args[1];
            EIManager manager = EIManager.Instance;

            // The binding the boss's ChannelFactory uses: reliable session over named pipes, buffered, 300 MB.
            CustomBinding binding = new CustomBinding();
            ReliableSessionBindingElement session = new ReliableSessionBindingElement();
            session.InactivityTimeout = TimeSpan.FromMinutes(20);
            binding.Elements.Add(session);
            NamedPipeTransportBindingElement pipe = new NamedPipeTransportBindingElement();
            pipe.TransferMode = TransferMode.Buffered;
            pipe.MaxReceivedMessageSize = 300L * 1024 * 1024;
            pipe.MaxBufferSize = 300 * 1024 * 1024;
            binding.Elements.Add(pipe);

            using (ServiceHost host = new ServiceHost(typeof(Worker), new Uri(string.Format("net.pipe://localhost/{0}/", args[2]))))
            {
                host.AddServiceEndpoint(typeof(IWorker), binding, "Proxy");
                host.Open();

                ChannelFactory<IRoad> road = new ChannelFactory<IRoad>(new NetNamedPipeBinding(),
                    new EndpointAddress(string.Format("net.pipe://localhost/{0}/Host", args[1])));
                road.CreateChannel().InformWorkStarted(args[2], 0, "EIWorker started");
                road.Close();

                new Thread(() => { while (IsRunning(parent)) Thread.Sleep(1000); Stop.Set(); }) { IsBackground = true }.Start();
                Stop.WaitOne();
            }
            return 0;
        }

        /// <summary>
        /// Polled, since a process that is not our child can't be waited for everywhere.
        /// </summary>
        private static bool IsRunning(int processId)
        {
            try
            {
                return !Process.GetProcessById(processId).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Calls the middleware directly for the boss; calls are made one at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = false)]
    class Worker : IWorker
    {
        public byte[] CallService(string part_name, string svc_name, byte[] dataStream)
        {
            return EIManager.Instance.CallService(part_name, svc_name, dataStream);
        }

        public int CallServiceAsync(string part_name, string svc_name, byte[] dataStream)
        {
            // EIManager calls asynchronously only from its UI thread; here that is the calling thread.
            EIManager.UIThread = Thread.CurrentThread;
            return EIManager.Instance.CallServiceAsync(part_name, svc_name, dataStream);
        }

        public void Shutdown(bool gracefully)
        {
            Program.Stop.Set();
        }
    }
}
