/*
 * Routes named service calls to Tuxedo or IXTOP servers chosen per partition, either directly or
 * through pooled EIWorker.exe child processes. A main process loads the partition and server
 * tables from the server's "epespartinfo" service. It publishes them, with its chosen
 * partition/server pair, into a named shared-memory block, and hosts a named-pipe service through
 * which workers report their start and send log lines. A worker process, marked by the static
 * _workProcess and _uuidBoss before the first Instance access, reads that block instead of
 * contacting the server. Both sides append pairs to the block and read them back, so each
 * partition resolves to one server across processes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.MemoryMappedFiles;
using System.IO;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Diagnostics;

namespace EI
{
    /// <summary>
    /// EIManager.
    /// </summary>  
    public class EIManager
    {
        /// <summary>
        /// Set to true before the first Instance access in a worker process; Initialize, WriteLog
        /// and CallService all branch on it, and changing it later does not rebuild the singleton.
        /// </summary>
        public static bool _workProcess = false;
        /// <summary>
        /// Guards the partition cache, the shared-memory read position and the worker pool within
        /// this process; GetPartServer, GetWorkerProcess and ReleaseWorkerProcess hold it for their
        /// whole run.
        /// </summary>
        private System.Threading.Mutex _objectMutex = null;
        /// <summary>
        /// Named "mutex_" plus _uuidBoss and shared between the main process and its workers; every
        /// read or write of the shared-memory block in this class happens while it is held.
        /// </summary>
        private System.Threading.Mutex _mutexShm = null;

        private static EIManager _instance = null;
        /// <summary>
        /// Serializes the lazy creation in Instance across threads.
        /// </summary>
        private static System.Threading.Mutex _instanceMutex = new System.Threading.Mutex();
        /// <summary>
        /// Partition name to server address, filled from the shared-memory pair list and by
        /// GetPartServer's own picks.
        /// </summary>
        private System.Collections.Hashtable _connectedPartServer;

        private System.IO.MemoryMappedFiles.MemoryMappedFile _mmf = null;
        /// <summary>
        /// Byte offset in the shared block up to which pairs have already been read into
        /// _connectedPartServer; only pairs past it are read again.
        /// </summary>
        private int _shPartServerReadPosition = 0;

        /// <summary>
        /// Header layout of the shared block: an Int32 at offset 0 holds where the data-set XML
        /// starts, one at 4 where the pair list starts, and one at 8 where it ends; the XML itself
        /// is written from offset 128.
        /// </summary>
        private const int SHM_INDEX_SIZE = 128;
        private const int SHM_INDEX_EIDATASET_START = 0;
        private const int SHM_INDEX_PARTSERVER_START = 4;
        private const int SHM_INDEX_PARTSERVER_END = 8;

        /// <summary>
        /// Static so it can be set through CurrentEPPartition before Instance builds the manager;
        /// when still null, Initialize in the main process picks one from the project
        /// configuration.
        /// </summary>
        private static string _epPartition = null;
        private string _mastEpPartition = null;
        private string _defaultPartition = null;
        private TALSADEX.EIDataSet _eiDataSet = null;
        private System.ServiceModel.ServiceHost _svcHostPipe = null;

        /// <summary>
        /// Rows come from "epespartinfo" in the main process and from the shared XML in a worker.
        /// </summary>
        public TALSADEX.EIDataSet.TEPPARTITIONDataTable Partitions
        {
            get
            {
                return _eiDataSet.TEPPARTITION;
            }
        }

        public static string CurrentEPPartition
        {
            get
            {
                return _epPartition;
            }
            set
            {
                _epPartition=value;
            }
        }

        public string MasterEPPartition
        {
            get
            {
                return _mastEpPartition;
            }
        }

        public string DefaultPartition
        {
            get
            {
                return _defaultPartition;
            }
        }

        /// <summary>
        /// Calls made on this thread go straight to the middleware instead of a worker; while it is
        /// unset, every non-worker CallService goes through a worker, since the current thread is
        /// never null.
        /// </summary>
        public static System.Threading.Thread UIThread
        {
            get;
            set;
        }

        /// <summary>
        /// Builds the singleton on first access under _instanceMutex. If Initialize throws,
        /// Unitialize frees what was already created, _instance goes back to null so the next
        /// access retries from scratch, and the exception reaches the caller.
        /// </summary>
        public static EIManager Instance
        {
            get
            {
                try
                {
                    _instanceMutex.WaitOne();
                    if (_instance == null)
                    {
                        _instance = new EIManager();
                        try
                        {
                            _instance.Initialize();
                        }
                        catch
                        {
                            _instance.Unitialize();
                            _instance = null;
                            throw;
                        }
                    }
                    return _instance;
                }
                finally
                {
                    _instanceMutex.ReleaseMutex();
                }
            }
        }

        #region  Logger for RemoteWorker
        /// <summary>
        /// In a worker, each message opens a new channel to the main process's Host endpoint (see
        /// Initialize) and sends the local time with it; any failure drops the message silently. In
        /// the main process, the message goes to Logger.Debug.
        /// </summary>
        public void WriteLog(string msg)
        {
            if (_workProcess)
            {
                try
                {
                    string strNamePipeUri = string.Format("net.pipe://localhost/{0}/Host", _uuidBoss);
                    ChannelFactory<IRoad> cf =
                        new ChannelFactory<IRoad>(new NetNamedPipeBinding(),
                            new EndpointAddress(strNamePipeUri));
                    IRoad proxy = cf.CreateChannel();
                    proxy.WriteLog(DateTime.Now, msg);
                    cf.Close();
                }
                catch (Exception)
                {
                }
            }
            else
                Logger.Debug(string.Format("{0}: {1}.", DateTime.Now, msg));
        }
        #endregion

        public static string _uuidBoss = null;
        /// <summary>
        /// Disposes the object mutex and the shared memory, and closes the pipe host only if it
        /// reached the Opened state; fields still null after a partial Initialize are skipped.
        /// </summary>
        private void Unitialize()
        {
            if (_objectMutex != null)
                _objectMutex.Dispose();

            if (_mmf != null)
                _mmf.Dispose();

            if (_svcHostPipe != null)
            {
                if (_svcHostPipe.State == System.ServiceModel.CommunicationState.Opened)
                    _svcHostPipe.Close();
            }

        }
        /// <summary>
        /// Worker branch: opens the block and mutex created by the main process, loads the XML
        /// tables and sets the read position to the start of the pair list, so the first
        /// GetPartServer call reads every pair published so far. Main branch: picks a partition and
        /// server, loads the tables from the server, creates and fills the block, then opens the
        /// pipe host.
        /// </summary>
        private void Initialize()
        {
            _eiDataSet = new TALSADEX.EIDataSet();
            _objectMutex = new System.Threading.Mutex(false);

            _shPartServerReadPosition = 0;
            _connectedPartServer = new System.Collections.Hashtable(100);
            if (_workProcess)
            {                
                string shmName = "shm_" + _uuidBoss;                
                // OpenExisting throws when no block with this name exists, which stops Initialize
                // and, through Instance, resets the singleton.
                _mmf = MemoryMappedFile.OpenExisting(shmName,MemoryMappedFileRights.ReadWrite);
                _mutexShm = System.Threading.Mutex.OpenExisting("mutex_" + _uuidBoss);

                try
                {
                    _mutexShm.WaitOne();
                    using (MemoryMappedViewStream istm = _mmf.CreateViewStream())
                    {
                        BinaryReader br = new BinaryReader(istm);
                        // Offset 0 gives the XML start, which the main process sets to 128.
                        istm.Seek(SHM_INDEX_EIDATASET_START, SeekOrigin.Begin);
                        int dsStartPos = br.ReadInt32();
                        istm.Seek(SHM_INDEX_PARTSERVER_START, SeekOrigin.Begin);
                        int ptStartPos = br.ReadInt32();

                        try
                        {
                            istm.Seek(dsStartPos, SeekOrigin.Begin);
                            // The XML ends where the pair list starts, so reading it does not
                            // consume the pairs; a read failure is printed and stops the worker.
                            _eiDataSet.ReadXml(istm, System.Data.XmlReadMode.IgnoreSchema);
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex.Message);
                            throw;
                        }

                        // The value at offset 4 is the start of the pair list, so the pair written
                        // by the main process is the first one read later.
                        istm.Seek(SHM_INDEX_PARTSERVER_START, SeekOrigin.Begin);
                        _shPartServerReadPosition = br.ReadInt32();
                    }
                }
                finally
                {
                    _mutexShm.ReleaseMutex();
                }

                   
            }
            else
            {
                // Appends EPDirectory to this process's PATH with a ';' separator; EIWorker.exe
                // processes started later with UseShellExecute false inherit it.
                System.Environment.SetEnvironmentVariable("PATH",
                    System.Environment.GetEnvironmentVariable("PATH") + ";" + EC.ProjectConfig.Instance.EPDirectory);
                
                // The worker pool and start signal are created only in the main process; a worker
                // never reaches GetWorkerProcess from CallService, because that method checks
                // _workProcess first.
                _idleManagedWorker = new Stack<WorkerProcess>();
                _workingManagedWorker = new Hashtable();
                _workStartSignal = new System.Threading.ManualResetEvent(false);

                // A configured default partition wins; otherwise the first partition row is used.
                // With no rows, _epPartition stays null, nothing matches in the loop below, and
                // Initialize ends with "No server configuration".
                if (_epPartition == null)
                {
                    if (!EC.ProjectConfig.Instance.CurrentPartitions.IsDefaultNull())
                    {
                        WriteLog(string.Format("_epPartition is null. Chose the defalut Part Name [{0}]", EC.ProjectConfig.Instance.Partitions[0].Default));
                        _epPartition = EC.ProjectConfig.Instance.Partitions[0].Default;
                    }
                    else
                    {
                        TALSADEX.ProjectConfigFile.PartitionRow[] partRows = EC.ProjectConfig.Instance.CurrentPartitions.GetPartitionRows();
                        if (partRows.Length > 0)
                        {
                            WriteLog(string.Format("_epPartition is null. Chose the first PartName [{0}]", partRows[0].PartName));
                            _epPartition = partRows[0].PartName;
                        }
                        else
                        {
                        }
                    }
                }

                List<string> servers = new List<string>();
                MiddleWareType middleWareType = MiddleWareType.Unkown;
                foreach (TALSADEX.ProjectConfigFile.PartitionRow partRow in EC.ProjectConfig.Instance.CurrentPartitions.GetPartitionRows())
                {
                    if (partRow.PartName == _epPartition)
                    {
                        foreach (TALSADEX.ProjectConfigFile.ServerRow serverRow in partRow.GetServerRows())
                        {
                            string serverAddr = serverRow.Address;
                            ushort serverPort = serverRow.Port;
                            string wsnAddr = null;
                            // For a server at srv1 port 7001, TUXEDO yields "//srv1:7001" and
                            // IXTOP yields "srv1:7001"; any other middleware name aborts
                            // Initialize.
                            if (partRow.Middleware == "TUXEDO")
                            {
                                wsnAddr = string.Format("//{0}:{1}", serverAddr, serverPort);
                                middleWareType = MiddleWareType.Tuxedo;
                            }
                            else if (partRow.Middleware == "IXTOP")
                            {
                                wsnAddr = string.Format("{0}:{1}", serverAddr, serverPort);
                                middleWareType = MiddleWareType.IMTOP;
                            }
                            else
                                throw new ApplicationException(string.Format("Unknown Middleware {0} for partition {1}", partRow.Middleware, _epPartition));

                            servers.Add(wsnAddr);
                        }
                        // Only the first partition row with this name is used; all its servers
                        // share its middleware, so middleWareType is set whenever servers is
                        // non-empty.
                        break;      //MUST HAVE
                    }
                }
                if (servers.Count == 0)
                {
                    throw new ApplicationException(string.Format("No server configuration for partition {0}", _epPartition));
                }
                string curEPServer = null;
                // servers is non-empty here, so middleWareType is one of the two cases and
                // curEPServer is the middleware manager's pick among the listed addresses.
                switch (middleWareType)
                {
                    case MiddleWareType.Tuxedo:
                        curEPServer = EITuxedoManager.GetPartServer(servers);                        
                        break;
                    case MiddleWareType.IMTOP:
                        curEPServer = EIImtopManager.GetPartServer(servers);                        
                        break;
                }
                // The main process's own partition is cached first, so GetPartServer returns it
                // without re-resolving.
                _connectedPartServer[_epPartition] = curEPServer;

                // Partition and server tables come from the server's "epespartinfo" service. A
                // failed call returns an EIInfo with flag -1, which stops initialization here.
                EIInfo outBlock = CallServiceDirectly(middleWareType, curEPServer, "epespartinfo", new EIInfo());
                if (outBlock.sys_info.flag < 0)
                    throw new ApplicationException(string.Format("epespartinfo failed on {0}: {1}", curEPServer, outBlock.sys_info.msg));
                _eiDataSet.TEPPARTITION.Merge(outBlock.Tables["TEPPARTITION"]);
                _eiDataSet.TEPSERVER.Merge(outBlock.Tables["TEPSERVER"]);

                // When several rows are flagged "Y", the last one wins; with none, the field stays
                // null. The default partition below follows the same rule.
                foreach (TALSADEX.EIDataSet.TEPPARTITIONRow partRow in _eiDataSet.TEPPARTITION.Rows)
                {
                    if (partRow.MASTER_PART == "Y")
                    {
                        _mastEpPartition = partRow.PART_NAME;
                    }
                }
                foreach (TALSADEX.EIDataSet.TEPPARTITIONRow partRow in _eiDataSet.TEPPARTITION.Rows)
                {
                    if (partRow.DEFAULT_PART == "Y")
                    {
                        _defaultPartition = partRow.PART_NAME;
                    }
                }

                // A fresh GUID per main process names the shared block, its mutex and the pipe
                // address, and is passed to each worker on its command line.
                _uuidBoss = Guid.NewGuid().ToString();
                string shmName = "shm_" + _uuidBoss;                
                // The block is fixed at 655360 bytes (640 KiB); the header, the XML and every pair
                // published later must fit in it.
                _mmf = MemoryMappedFile.CreateOrOpen(shmName, 655360, MemoryMappedFileAccess.ReadWrite);
                try
                {
                    // Created already owned, so no worker can read the block before the header is
                    // complete; the finally releases it.
                    _mutexShm = new System.Threading.Mutex(true, "mutex_" + _uuidBoss);
                    using (MemoryMappedViewStream istm = _mmf.CreateViewStream())
                    {
                        BinaryWriter bw = new BinaryWriter(istm);
                        istm.Seek(SHM_INDEX_EIDATASET_START, SeekOrigin.Begin);
                        // Offset 0 gets 128, the XML start used by workers.
                        bw.Write(SHM_INDEX_SIZE);
                        istm.Seek(SHM_INDEX_SIZE, SeekOrigin.Begin);
                        _eiDataSet.WriteXml(istm, System.Data.XmlWriteMode.IgnoreSchema);
                        // The pair list starts right after the XML. BinaryWriter writes each
                        // string with a length prefix, which BinaryReader.ReadString in
                        // GetPartServer reads back.
                        int ptStartPos = (int)istm.Position;
                        bw.Write(_epPartition);
                        bw.Write(curEPServer);
                        _shPartServerReadPosition = (int)istm.Position;
                        // Offsets 4 and 8 are written back to back: the pair-list start, then its
                        // end, which equals the current read position.
                        istm.Seek(SHM_INDEX_PARTSERVER_START, SeekOrigin.Begin);
                        bw.Write(ptStartPos);
                        bw.Write(_shPartServerReadPosition);
                    }
                }
                finally
                {
                    _mutexShm.ReleaseMutex();
                }

                string svcAddrPipe = string.Format("net.pipe://localhost/{0}/", _uuidBoss);
                _svcHostPipe = new ServiceHost(typeof(Road),
                    new Uri(svcAddrPipe)
                    );
                _svcHostPipe.AddServiceEndpoint(typeof(EI.IRoad), new NetNamedPipeBinding(), @"Host");
                System.Console.WriteLine("Service started. Available in following endpoints");
                foreach (System.ServiceModel.Description.ServiceEndpoint endpoint in _svcHostPipe.Description.Endpoints)
                {
                    System.Console.WriteLine(endpoint.ListenUri.AbsoluteUri);
                }
                // Opened last, after the block is ready.
                _svcHostPipe.Open();
            }
        }

        /// <summary>
        /// Looks the partition up in the loaded TEPPARTITION table and maps its MIDDLEWARE text to
        /// the enum; an unknown name or value throws.
        /// </summary>
        private MiddleWareType GetPartServerType(string part_name)
        {
            TALSADEX.EIDataSet.TEPPARTITIONRow partRow = _eiDataSet.TEPPARTITION.FindByPART_NAME(part_name);
            if (partRow == null)
            {
                throw new ApplicationException(string.Format("unknown part name {0}", part_name));
            }
            if (partRow.MIDDLEWARE == "TUXEDO")
            {                
                return MiddleWareType.Tuxedo;                
            }
            else if (partRow.MIDDLEWARE == "IXTOP")
            {                
                return MiddleWareType.IMTOP;
            }
            else
            {
                throw new ApplicationException(string.Format("unknown middleware type {0} for part {1}", partRow.MIDDLEWARE, part_name));
            }
        }

        /// <summary>
        /// Returns one server per partition, shared by the main process and all its workers. The
        /// lookup order is the local cache, then the pairs other processes appended since the last
        /// read, then a local pick among the partition's TEPSERVER addresses. _mutexShm is released
        /// while the pick is made, so the block is read again before anything is published.
        /// </summary>
        private string GetPartServer(string part_name)
        {
            try
            {
                _objectMutex.WaitOne();

                if (_connectedPartServer.ContainsKey(part_name))
                {
                    return (string)_connectedPartServer[part_name];
                }                
                try
                {
                    _mutexShm.WaitOne();
                    using (MemoryMappedViewStream istm = _mmf.CreateViewStream())
                    {
                        BinaryReader br = new BinaryReader(istm);
                        // Offset 8 marks the end of the pair list; anything between the read
                        // position and it was appended since this process last looked.
                        istm.Seek(SHM_INDEX_PARTSERVER_END, SeekOrigin.Begin);
                        int endReadPosition = br.ReadInt32();
                        if (endReadPosition > _shPartServerReadPosition)
                        {
                            istm.Seek(_shPartServerReadPosition, SeekOrigin.Begin);
                            // Each entry is two length-prefixed strings, partition name then
                            // server; a later entry for the same name overwrites an earlier one in
                            // the cache.
                            while (istm.Position < endReadPosition)
                            {
                                string partName = br.ReadString();
                                string server = br.ReadString();
                                _connectedPartServer[partName] = server;
                            }
                            _shPartServerReadPosition = (int)istm.Position;
                            if (_connectedPartServer.ContainsKey(part_name))
                            {
                                return (string)_connectedPartServer[part_name];
                            }
                        }
                    }
                }
                finally
                {
                    _mutexShm.ReleaseMutex();
                }

                List<string> servers = new List<string>();
                TALSADEX.EIDataSet.TEPPARTITIONRow partRow = _eiDataSet.TEPPARTITION.FindByPART_NAME(part_name);
                if (partRow == null)
                {
                    throw new ApplicationException(string.Format("unknown part name {0}", part_name));
                }
                // WSNADDR values are passed as they are to the middleware manager, which picks
                // one.
                TALSADEX.EIDataSet.TEPSERVERRow[] serverRows = partRow.GetTEPSERVERRows();
                foreach (TALSADEX.EIDataSet.TEPSERVERRow serverRow in serverRows)
                {
                    servers.Add(serverRow.WSNADDR);
                }

                string curEPServer = null;
                if (partRow.MIDDLEWARE == "TUXEDO")
                {
                    curEPServer = EITuxedoManager.GetPartServer(servers);                    
                }
                else if (partRow.MIDDLEWARE == "IXTOP")
                {
                    curEPServer = EIImtopManager.GetPartServer(servers);                    
                }
                else
                {
                    throw new ApplicationException(string.Format("unknown middleware type {0} for part {1}", partRow.MIDDLEWARE, part_name));
                }
                // The local pick is cached only once it is published below; a pair published
                // meanwhile for the same name wins.
                try
                {
                    _mutexShm.WaitOne();
                    using (MemoryMappedViewStream istm = _mmf.CreateViewStream())
                    {
                        BinaryReader br = new BinaryReader(istm);
                        istm.Seek(SHM_INDEX_PARTSERVER_END, SeekOrigin.Begin);
                        int endReadPosition = br.ReadInt32();
                        // When nothing new was published, the read position already equals the
                        // list end, so the append below lands right after the last pair.
                        istm.Seek(_shPartServerReadPosition, SeekOrigin.Begin);
                        if (endReadPosition > _shPartServerReadPosition)
                        {
                            while (istm.Position < endReadPosition)
                            {
                                string partName = br.ReadString();
                                string server = br.ReadString();
                                _connectedPartServer[partName] = server;
                            }
                            _shPartServerReadPosition = (int)istm.Position;
                        }
                        if (_connectedPartServer.Contains(part_name))
                        {
                            return (string)_connectedPartServer[part_name];                            
                        }
                        else
                        {
                            _connectedPartServer[part_name] = curEPServer;
                            BinaryWriter bw = new BinaryWriter(istm);
                            bw.Write(part_name);
                            bw.Write(curEPServer);
                            _shPartServerReadPosition = (int)istm.Position;
                            // The new end goes to offset 8 only after both strings are written,
                            // all under _mutexShm, so a reader never sees a half-written pair.
                            istm.Seek(SHM_INDEX_PARTSERVER_END, SeekOrigin.Begin);
                            bw.Write(_shPartServerReadPosition);
                            return curEPServer;
                        }
                    }
                }
                finally
                {
                    _mutexShm.ReleaseMutex();
                }                
            }
            finally
            {
                _objectMutex.ReleaseMutex();
            }            
        }

        #region RemoteWorker
        /// <summary>
        /// One EIWorker.exe child and its pipe channel factory; part_name and call_count record
        /// which partition it currently serves and how many calls are in flight.
        /// </summary>
        public class WorkerProcess
        {
            public string guid;
            public Process process;
            public ChannelFactory<IWorker> factory;
            public string part_name;
            public int call_count;
        }

        
        /// <summary>
        /// Idle workers are reused last-in first-out; busy ones are keyed by partition, so
        /// overlapping calls for one partition share a worker.
        /// </summary>
        Stack<WorkerProcess> _idleManagedWorker;
        Hashtable _workingManagedWorker;
        
        /// <summary>
        /// Reference-counts workers per partition. Example: two overlapping calls for A; the first
        /// pops an idle worker or starts one (count 1), and the second finds it in
        /// _workingManagedWorker (count 2). Each call must be paired with ReleaseWorkerProcess,
        /// which returns the worker to the idle stack once the count reaches 0.
        /// </summary>
        private WorkerProcess GetWorkerProcess(string part_name)
        {
            try
            {
                _objectMutex.WaitOne();
                WorkerProcess workerProcess;
                if (_workingManagedWorker.ContainsKey(part_name))
                {
                    workerProcess = (WorkerProcess)_workingManagedWorker[part_name];
                    workerProcess.call_count++;
                }
                else if (_idleManagedWorker.Count > 0)
                {
                    workerProcess = _idleManagedWorker.Pop();
                    _workingManagedWorker[part_name] = workerProcess;
                    workerProcess.call_count = 1;
                    workerProcess.part_name = part_name;
                }
                else
                {
                    workerProcess = new WorkerProcess();
                    workerProcess.guid = Guid.NewGuid().ToString();
                    workerProcess.call_count = 0;
                    workerProcess.part_name = null;

                    // Arguments are this process's id, _uuidBoss and the worker's own GUID; the
                    // Proxy address below is built from that same GUID.
                    string exeName = System.IO.Path.Combine(EC.ProjectConfig.Instance.EPDirectory, "EIWorker.exe");
                    string args = string.Format("{0} {1} {2}"
                        , System.Diagnostics.Process.GetCurrentProcess().Id, _uuidBoss, workerProcess.guid);
                    System.Diagnostics.ProcessStartInfo processStartInfo = new ProcessStartInfo(exeName, args);
                    processStartInfo.CreateNoWindow = false;
                    processStartInfo.UseShellExecute = false;

                    // Waits until the worker calls back InformWorkStarted over the Host pipe. It
                    // runs while _objectMutex is held, so it gives up when the worker exits first
                    // or has not reported within a minute.
                    _workStartSignal.Reset();
                    workerProcess.process = Process.Start(processStartInfo);
                    int waitedSeconds = 0;
                    while (!_workStartSignal.WaitOne(1000))
                        if (workerProcess.process.HasExited || ++waitedSeconds >= 60)
                            throw new ApplicationException(string.Format("EIWorker {0} did not report its start", workerProcess.guid));

                    string address = string.Format("net.pipe://localhost/{0}/Proxy", workerProcess.guid);
                    
                    // Reliable session element first and named-pipe transport last, since a custom
                    // binding needs the transport at the bottom. The ReliableSession wrapper sets
                    // the element's inactivity timeout to 20 minutes, and buffered messages may be
                    // up to 300 MiB (314572800 bytes).
                    CustomBinding cb = new CustomBinding();
                    ReliableSessionBindingElement rbe = new ReliableSessionBindingElement();
                    System.ServiceModel.ReliableSession rs = new System.ServiceModel.ReliableSession(rbe);
                    rs.InactivityTimeout = TimeSpan.FromMinutes(20);                    
                    cb.Elements.Add(rbe);
                    NamedPipeTransportBindingElement npbe = new NamedPipeTransportBindingElement();
                    npbe.TransferMode = TransferMode.Buffered;
                    npbe.MaxReceivedMessageSize = 300L * 1024 * 1024;
                    npbe.MaxBufferSize = 300 * 1024 * 1024;
                    cb.Elements.Add(npbe);
                    
                    workerProcess.factory =
                       new ChannelFactory<IWorker>(cb, new EndpointAddress(address));

                    // A newly started worker never passes through the idle stack; it is bound
                    // straight to this partition with count 1.
                    _workingManagedWorker[part_name] = workerProcess;
                    workerProcess.call_count = 1;
                    workerProcess.part_name = part_name;
                }
                return workerProcess;
            }
            finally
            {
                _objectMutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Decrements the count; at zero the worker's partition is cleared, it is removed under the
        /// given name and pushed back as idle, while its process keeps running.
        /// </summary>
        private void ReleaseWorkerProcess(string part_name, WorkerProcess wp)
        {
            try
            {
                _objectMutex.WaitOne();
                wp.call_count--;
                if (wp.call_count == 0)
                {
                    wp.part_name = null;

                    _workingManagedWorker.Remove(part_name);
                    _idleManagedWorker.Push(wp);
                }
            }
            finally
            {
                _objectMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Reset before each launch and set by ConfirmWorkStart; one signal serves all launches
        /// because they run one at a time under _objectMutex.
        /// </summary>
        private System.Threading.ManualResetEvent _workStartSignal;

        /// <summary>
        /// Reached through Road.InformWorkStarted; name, flag and msg are ignored, so any report
        /// counts as a start.
        /// </summary>
        public void ConfirmWorkStart(string name, int flag, string msg)
        {
            _workStartSignal.Set();
        }
        #endregion
                

        #region CallService
        /// <summary>
        /// Goes straight to the middleware inside a worker or on UIThread. Any other thread hands
        /// the call to the partition's worker over its Proxy pipe with a one-hour operation
        /// timeout. ReleaseWorkerProcess runs in the finally, so the worker's count drops even when
        /// the call fails.
        /// </summary>
        public byte[] CallService(string part_name, string svc_name, byte[] b)
        {                       
            if (_workProcess || System.Threading.Thread.CurrentThread == UIThread)
            {                                
                MiddleWareType middleware = GetPartServerType(part_name);
                string wsnAddr = GetPartServer(part_name);
                switch (middleware)
                {
                    case MiddleWareType.Tuxedo:
                        return EITuxedoManager.CallService(wsnAddr, svc_name, b);
                    case MiddleWareType.IMTOP:
                        return EIImtopManager.CallService(wsnAddr, svc_name, b);
                }
                throw new ApplicationException("Unknown middleware type");
            }
            else
            {
                WorkerProcess workerProcess = GetWorkerProcess(part_name);
                System.ServiceModel.IClientChannel channel = null;
                try
                {
                    IWorker proxy = workerProcess.factory.CreateChannel();

                    channel = proxy as System.ServiceModel.IClientChannel;
                    channel.OperationTimeout = new TimeSpan(1, 0, 0);                    
                    byte[] result = proxy.CallService(part_name, svc_name, b);
                    channel.Close();

                    return result;
                }
                catch
                {
                    // A failed call's channel and its reliable session are released at once.
                    if (channel != null)
                        channel.Abort();
                    throw;
                }
                finally
                {
                    ReleaseWorkerProcess(part_name, workerProcess);
                }
            }           
        }
        /// <summary>
        /// Stamps the culture and a 14-digit local timestamp into sys_info, serializes, and returns
        /// the decoded reply. Any exception becomes an EIInfo with flag -1 and the exception
        /// message, so callers check sys_info.flag instead of catching.
        /// </summary>
        public EIInfo CallService(string part_name, string svc_name, EIInfo i_blks)
        {
            i_blks.sys_info.culture = EC.UserConfig.Instance.CurrentCulture.IcuCulture;
            i_blks.sys_info.datetime = DateTime.Now.ToString("yyyyMMddHHmmss");            
            byte[] i_buf = i_blks.Serialize();
            Logger.Info(string.Format("Call partition [{0}] service[{1}] user[{2}] formname[{3}]"
                , part_name
                , svc_name
                , i_blks.sys_info.userid
                , i_blks.sys_info.formname));
            try
            {
                byte[] o_buf = CallService(part_name, svc_name, i_buf);
                return EIInfo.Deserialize(o_buf);
            }
            catch (System.Exception x)
            {
                EIInfo result = new EIInfo();
                result.sys_info.flag = -1;
                result.sys_info.msg = x.Message;
                return result;
            }
        }
        /// <summary>
        /// Request and reply both use Encoding.Default; exceptions are not caught here, unlike in
        /// the EIInfo overload.
        /// </summary>
        public string CallService(string part_name, string svc_name, string w)
        {
            var encoding = System.Text.Encoding.Default;
            byte[] i_buf=encoding.GetBytes(w);
            byte[] o_buf = CallService(part_name,svc_name,i_buf);
            return encoding.GetString(o_buf);
        }

        #endregion

        #region Direct CallService
        /// <summary>
        /// Bypasses partition lookup and workers, so Initialize can use it before any table is
        /// loaded; it returns null for a middleware value other than the two handled.
        /// </summary>
        public byte[] CallServiceDirectly(MiddleWareType middleware, string wsnAddr, string svc_name, byte[] b)
        {
            switch (middleware)
            {
                case MiddleWareType.Tuxedo:
                    return EITuxedoManager.CallService(wsnAddr, svc_name, b);
                case MiddleWareType.IMTOP:
                    return EIImtopManager.CallService(wsnAddr, svc_name, b);
            }
            return null;
        }
        /// <summary>
        /// Same stamping and error handling as the partition overload; Initialize relies on the
        /// flag -1 result to detect a failed "epespartinfo".
        /// </summary>
        private EIInfo CallServiceDirectly(MiddleWareType middleware, string wsnAddr, string svc_name, EIInfo i_blks)
        {
            i_blks.sys_info.culture = EC.UserConfig.Instance.CurrentCulture.IcuCulture;
            i_blks.sys_info.datetime = DateTime.Now.ToString("yyyyMMddHHmmss");            
            byte[] i_buf = i_blks.Serialize();
            Logger.Info(string.Format("[SERVICE] Call service[{0}] user[{1}] formname[{2}]"                
                , svc_name
                , i_blks.sys_info.userid
                , i_blks.sys_info.formname));
            try
            {
                byte[] o_buf = CallServiceDirectly(middleware, wsnAddr, svc_name, i_buf);
                return EIInfo.Deserialize(o_buf);
            }
            catch (System.Exception x)
            {
                EIInfo result = new EIInfo();
                result.sys_info.flag = -1;
                result.sys_info.msg = x.Message;
                return result;
            }
        }
        private string CallServiceDirectly(MiddleWareType middleware, string wsnAddr, string svc_name, string w)
        {
            var encoding = System.Text.Encoding.Default;
            byte[] i_buf = encoding.GetBytes(w);
            byte[] o_buf = CallServiceDirectly(middleware, wsnAddr, svc_name, i_buf);
            return encoding.GetString(o_buf);
        }
        #endregion

        /// <summary>
        /// Each shortcut supplies a partition name held by the manager: the master, the current
        /// (static) or the default one.
        /// </summary>
        public EIInfo CallMasterEPService(string svc_name, EIInfo i_blks)
        {
            return CallService(_mastEpPartition, svc_name, i_blks);
        }
        public EIInfo CallEPService(string svc_name, EIInfo i_blks)
        {
            return CallService(_epPartition, svc_name, i_blks);
        }
        public EIInfo CallService(string svc_name, EIInfo i_blks)
        {
            return CallService(_defaultPartition, svc_name, i_blks);
        }
        public string CallService(string svc_name, string w)
        {
            return CallService(_defaultPartition, svc_name, w);
        }
        public byte[] CallService(string svc_name, byte[] b)
        {
            return CallService(_defaultPartition, svc_name, b);
        }

        /// <summary>
        /// Unlike CallService, the direct path here depends only on UIThread, not on _workProcess;
        /// the int from the middleware manager or the worker is returned unchanged.
        /// </summary>
        public int CallServiceAsync(string part_name, string svc_name, byte[] b)
        {
            if (System.Threading.Thread.CurrentThread == UIThread)
            {
                MiddleWareType middleware=GetPartServerType(part_name);
                string wsnAddr=GetPartServer(part_name);
                switch (middleware)
                {
                    case MiddleWareType.Tuxedo:
                        return EITuxedoManager.CallServiceAsync(wsnAddr, svc_name, b);
                    case MiddleWareType.IMTOP:
                        return EIImtopManager.CallServiceAsync(wsnAddr, svc_name, b);
                }
                throw new ApplicationException("Unknown middleware type");
            }
            else
            {
                WorkerProcess workerProcess = GetWorkerProcess(part_name);
                System.ServiceModel.IClientChannel channel = null;
                try
                {
                    IWorker proxy = workerProcess.factory.CreateChannel();

                    channel = proxy as System.ServiceModel.IClientChannel;
                    channel.OperationTimeout = new TimeSpan(1, 0, 0);
                    int result = proxy.CallServiceAsync(part_name, svc_name, b);
                    channel.Close();
                    return result;
                }
                catch
                {
                    if (channel != null)
                        channel.Abort();
                    throw;
                }
                finally
                {
                    ReleaseWorkerProcess(part_name, workerProcess);
                }
            }           
        }
        /// <summary>
        /// Stamps and serializes like the synchronous overload, but exceptions propagate instead of
        /// becoming a flag -1 result.
        /// </summary>
        public int CallServiceAsync(string part_name, string svc_name, EIInfo i_blks)
        {            
            i_blks.sys_info.culture = EC.UserConfig.Instance.CurrentCulture.IcuCulture;
            i_blks.sys_info.datetime = DateTime.Now.ToString("yyyyMMddHHmmss");            
            byte[] i_buf = i_blks.Serialize();
            Logger.Info(string.Format("[SERVICE] Call service[{0}] user[{1}] formname[{2}]"                
                , svc_name
                , i_blks.sys_info.userid
                , i_blks.sys_info.formname));
            return CallServiceAsync(part_name, svc_name, i_buf);
        }
        public int CallServiceAsync(string svc_name, EIInfo i_blks)
        {
            return CallServiceAsync(_defaultPartition, svc_name, i_blks);
        }
    }

    /// <summary>
    /// With UseSynchronizationContext false, pipe calls run on their own threads instead of being
    /// posted to the synchronization context of the thread that opened the host.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false)]
    public class Road : IRoad
    {
        #region IRoad Members

        /// <summary>
        /// Called by a worker at start-up; it only sets the start signal that GetWorkerProcess
        /// waits on.
        /// </summary>
        public void InformWorkStarted(string name, int flag, string msg)
        {
            EI.EIManager.Instance.ConfirmWorkStart(name, flag, msg);
        }
        #endregion        

        /// <summary>
        /// Receives lines sent by a worker's WriteLog, logged with the worker's timestamp.
        /// </summary>
        public void WriteLog(DateTime logTime, string msg)
        {
            Logger.Debug(string.Format("{0}: {1}.", logTime, msg));
        }
    }

}
