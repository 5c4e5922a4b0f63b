using System;
using System.Collections.Generic;
using ModbusProtocol.ModbusManager;
using ModbusProtocol.ModbusRemote;
using FileManager.FileManagerRemote.RemoteServer;
using CommunicationPorts.PortDefinition;
using CommunicationPorts.SerialPort;
using System.Threading;
using FileManager.ProvidedObjects;
using FileManager.RequiredInterfaces;
using ModbusServices;
using ModbusServices.FMP;

namespace MultiPort
{
    /// <summary>
    /// This class manages several serial ports used to connect devices and download files into them.
    /// </summary>
    class MultiPortManager
    {

        //-----
        // 
        //  Internal and Class attributs
        //
        //-----
        private List<ComPortManager> comPortManagerList;
        private List<ModbusRemoteClient> remoteClientList;
        private List<FileRemServer> fmLocalClientList;
        private List<SerialPortManager> serialPortManagerList;
        private ModbusManager modbusManager;
        private int portCount;
        public string parity;
        public string stopBits;
        public string dataBits;
        public string baudRate;

        
        private readonly IFileManager fileManager ;
        //this will hold the current state of all the device
        public List<portState> deviceStates ;
        //device we are trying to connect or already connected (for debug purpose)
        private int connectedDeviceCount;

        // A method delegate
        public delegate void MsgHandler(int deviceId, string msg, portState state);

        // an event declared to use the delegate's signature
        public event MsgHandler onNewMsg;

        /// <summary>
        /// class constructor
        /// </summary>
        public MultiPortManager()
        {
            // Goes up only when connectDevice confirms a device, and down only when
            // disconnectdevice closes a port that was open.
            connectedDeviceCount = 0 ;
            // File paths like "Keypad1:\\name" are resolved by this provider through the logical
            // file systems registered in createNewServerInRemote.
            fileManager = FileManager.Manager.FileManager.GetLocalProvider() ;

            comPortManagerList = new List<ComPortManager>();
            serialPortManagerList = new List<SerialPortManager>();
            remoteClientList = new List<ModbusRemoteClient>();
            
            fmLocalClientList = new List<FileRemServer>();

            ModbusFactory modbusFactory = new ModbusFactory();
            deviceStates = new List<portState>();

            modbusManager = modbusFactory.ModbusManagerFactory(false);
            // Address 0 sends the keypad requests through the polling server, which hands each
            // one to the keypad of its port when that keypad polls.
            modbusManager.ModbusLocalClient.ModbusAddress = 0;
            portCount = 0;
            // Start with no registered local file systems so that the first added port maps to
            // "Keypad0:\\".
            removeAllServerInRemote();
            
        }

        //-----
        // 
        //  getter and setter for member
        //
        //-----

        public List<ComPortManager> ComPortManagerList
        {
            get { return comPortManagerList; }
            set { comPortManagerList = value; }
        }

        public int PortCount
        {
            get { return portCount; }
        }

        public int ConnectedDeviceCount
        {
            get { return connectedDeviceCount; }
        }


        /// <summary>
        /// this method add an additional port to the list . 
        /// </summary>
        /// <returns></returns>
        public bool addPort()
        {
            ComPortManager comPortManager = new ComPortManager(false);
            SerialPortManager serialPortManager = new SerialPortManager();
            ModbusRemoteClient remoteClient = new ModbusRemoteClient(modbusManager.ModbusLocalServer);
            // The list index, the Modbus port ID, the file-manager client ID and the drive name
            // all come from portCount, so they must stay equal. For example, the third port gets
            // index 2 and drive "Keypad2:\\". If registration fails, the new objects are dropped
            // and no list changes.
            if (createNewServerInRemote(deviceName + portCount + ":\\"))
            {
                // Port IDs are bytes, so with 256 or more ports the cast wraps around (256 becomes
                // 0).
                remoteClient.setPortID((byte)portCount);
                comPortManager.CommunicationManager = serialPortManager;
                comPortManagerList.Add(comPortManager);
                comPortManager.SetPortClient(remoteClient);
                comPortManager.SetPortInListeningMode(false);
                serialPortManagerList.Add(serialPortManager);
                remoteClientList.Add(remoteClient);
                // deviceStates runs parallel to the other lists. A new port starts NotOpen, so
                // downloads skip it until connectDevice succeeds.
                deviceStates.Add(portState.NotOpen);
                portCount++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// this method will add delete all ports 
        /// </summary>
        public void deleteAllPorts()
        {
            // All parallel lists and the registered file systems are cleared together to keep
            // indices aligned, once each connected device is disconnected and its port closed.
            for (int i = 0; i < portCount; i++)
            {
                disconnectdevice(i);
            }
            comPortManagerList.Clear();
            serialPortManagerList.Clear();
            remoteClientList.Clear();
            deviceStates.Clear();
            removeAllServerInRemote();
            portCount = 0;
        }

        /// <summary>
        /// this method delete the last port to the list . 
        /// </summary>
        /// <returns></returns>
        public bool deletePort()
        {
            // Only the last port can be removed, because its index is also its drive name and port
            // ID. Removing a middle entry would shift every later index.
            if (removeServerInRemote(deviceName + (portCount - 1) + ":\\"))
            {
                comPortManagerList.RemoveAt(comPortManagerList.Count - 1);
                serialPortManagerList.RemoveAt(serialPortManagerList.Count - 1);
                remoteClientList.RemoveAt(remoteClientList.Count - 1);
                deviceStates.RemoveAt(deviceStates.Count - 1);
                portCount--;
                return true;
            }
            return false;
        }

        private bool removeServerInRemote(string logicalPath)
        {
            
            // This drops the last FileRemServer whatever path was given. That matches only because
            // ports are always removed from the end.
            if (FileManager.Manager.FileManager.UnRegisterLocalFS(logicalPath))
            {
                fmLocalClientList.RemoveAt(fmLocalClientList.Count - 1);
                return true;
            }
            return false;
        }

        private void removeAllServerInRemote()
        {
            FileManager.Manager.FileManager.UnRegisterAllLocalFS();
            fmLocalClientList.Clear();
        }


        private bool createNewServerInRemote(string logicalPath)
        {
            ModbusFMLocalClient remoteClient = new ModbusFMLocalClient();
            // portCount has not been incremented yet, so the client ID equals the index the new
            // port will take.
            remoteClient.setClientID((byte)portCount);
            FileRemServer remoteServer = new FileRemServer(remoteClient);

            if (FileManager.Manager.FileManager.RegisterNewFSInLocal(remoteServer, logicalPath, serverLogicalRootPath))
            {
                fmLocalClientList.Add(remoteServer);
                return true;
            }
            return false;
        }

        

        /// <summary>
        /// this method will set the port of the selected Com port manager 
        /// </summary>
        /// <param name="portNumber">port number in the list</param>
        /// <param name="name">name of the port (e.g COM1)</param>
        public void setPortName(int portNumber, string name)
        {
            // portNumber is a list index from 0 to PortCount - 1.
            serialPortManagerList[portNumber].PortName = name;
        }

        /// <summary>
        /// this method will connect the device 
        /// we will first open, close and re-open the port  to be sure the port settings are set.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <returns>true if the device is connected</returns>
        internal bool connectDevice(int  portNumber)
        {

            
            // These settings go to the one Modbus client shared by every port, so the latest call
            // applies them to all ports.
            modbusManager.ModbusLocalClient.ModbusBaudRate = baudRate;
            modbusManager.ModbusLocalClient.ModbusDataBits = dataBits;
            modbusManager.ModbusLocalClient.ModbusParity = parity;
            modbusManager.ModbusLocalClient.ModbusStopBits = stopBits;


            // The first open always uses the default framing: 19200 baud, 8 data bits, even
            // parity, one stop bit. The second open uses the public fields.
            serialPortManagerList[portNumber].StopBits = DEFAULT_MODBUS_STOPBITS;
            serialPortManagerList[portNumber].Parity = DEFAULT_MODBUS_PARITY;
            serialPortManagerList[portNumber].DataBits = DEFAULT_MODBUS_DATABITS;
            serialPortManagerList[portNumber].BaudRate = DEFAULT_MODBUS_BAUDRATE;
            // This snapshot lets the check require received frames during each of the two opens.
            int inFrameCountBeforeFirstTry = remoteClientList[portNumber].InFrameCount;
            
            if (serialPortManagerList[portNumber].OpenPort())
            {
                // The 500 ms window is when frames must arrive to raise InFrameCount. A shorter
                // wait leaves less time for them to be counted.
                Thread.Sleep(500);

                if (serialPortManagerList[portNumber].ClosePort())
                {
                    int inFrameCountAfterFirstTry = this.remoteClientList[portNumber].InFrameCount;
                    
                    serialPortManagerList[portNumber].StopBits = stopBits;
                    serialPortManagerList[portNumber].Parity = parity;
                    serialPortManagerList[portNumber].DataBits = dataBits;
                    serialPortManagerList[portNumber].BaudRate = baudRate;

                    if (serialPortManagerList[portNumber].OpenPort())
                    {
                        Thread.Sleep(500);

                        // The device counts as connected only if the count rose in both windows.
                        // For example, 10 -> 12 -> 15 passes, while 10 -> 10 -> 13 fails.
                        int inFrameCountAfterSecondTry = remoteClientList[portNumber].InFrameCount;

                        //if the message has been correctly decoded and the number of message increase each time
                        if ((inFrameCountBeforeFirstTry < inFrameCountAfterFirstTry) && (inFrameCountAfterFirstTry < inFrameCountAfterSecondTry))
                        {
                            deviceStates[portNumber] = portState.Open;
                            connectedDeviceCount = this.ConnectedDeviceCount + 1;
                            
                            return true;
                        }

                    }


                }
            }
            // Every failure path ends here with the port closed and deviceStates left unchanged.
            serialPortManagerList[portNumber].ClosePort();
            return false;
        }



        /// <summary>
        /// this method will disconnect the device 
        /// </summary>
        /// <param name="portNumber"></param>
        /// <returns>true if the device is disconnected</returns>
        internal bool disconnectdevice(int portNumber)
        {
            // NotOpen and ConnectError already count as disconnected, so true is returned without
            // touching the port.
            if (deviceStates[portNumber] != portState.NotOpen && deviceStates[portNumber] != portState.ConnectError)
            {
                if (serialPortManagerList[portNumber].ClosePort())
                {
                    // threadList stays null until the first TransfertDataToDevices call.
                    if (threadList!=null&& threadList.ContainsKey(portNumber))
                    {
                        threadList[portNumber].Abort();
                    }
                    deviceStates[portNumber] = portState.NotOpen;
                    // If ClosePort fails, the state and the counter are kept and false is
                    // returned.
                    connectedDeviceCount = this.ConnectedDeviceCount -1;

                    return true;
                }
                return false;
            }
            return true;
        }


        //needed constants
        public const string deviceName = "Keypad";
        /// <summary>
        /// Each file is written in chunks of at most 200 bytes, one FileWrite per chunk.
        /// </summary>
        const int max_buffer_size = 200;
        const string serverLogicalRootPath = "Keypad\\";
        /// <summary>
        /// This is the framing for the first open in connectDevice. It equals the defaults in
        /// CommunicationConfig.
        /// </summary>
        const String DEFAULT_MODBUS_STOPBITS = "One";
        const String DEFAULT_MODBUS_PARITY = "Even";
        const String DEFAULT_MODBUS_DATABITS = "8";
        const String DEFAULT_MODBUS_BAUDRATE = "19200";

        /// <summary>
        /// this method will download the files into the flash for one device
        /// 
        /// </summary>
        /// 
        /// 
        /// <param name="deviceId">the device id</param>
        /// <param name="data">data to send</param>
        /// <param name="files">file name </param>
        private void tranferDataToOneDevice(int deviceId , List<byte[]> data, List<string> files)
        {

            // Only the first min(data.Count, files.Count) pairs are counted and written. Any extra
            // entries in the longer list are ignored.
            double dataSizeSum = 0;
            for(int i = 0;i<data.Count && i < files.Count ; i++)
            {
                dataSizeSum += data[i].Length;
            }
            // Doubles keep the percentage from using integer division. For example, 1000 total
            // with 400 remaining shows "60.00%".
            double remainingData = dataSizeSum;


            reportStatus(deviceId, "Downloading", portState.Downloading);
            // An error from an earlier run is cleared, so this run alone decides the completion.
            deviceStates[deviceId] = portState.Open;
            for (int i = 0; i < data.Count && i < files.Count; i++)
            {
                // For deviceId 1 and file "a.bin", the path is "Keypad1:\\a.bin", which is the
                // drive addPort registered for that index.
                Handle hFile = fileManager.FileOpen(deviceName + deviceId + ":\\" + files[i], "w");
                    
                if (hFile != null && data[i] != null)
                {
                    byte[] buf = new byte[max_buffer_size];

                    // Now Write the target file
                    int currentPtr = 0;
                    // The retry budget covers the whole file, not each chunk. The fourth failed
                    // write anywhere in the file stops it.
                    int nTryBeforeException = 3;

                    do
                    {
                        System.Console.WriteLine("File " + i + ", remaining data  : " + remainingData);
                        // This guards the division. When every file is empty the sum is 0, and
                        // "invalid data size" is reported instead.
                        if(dataSizeSum >= 1)
                            reportStatus(deviceId, "Progress : " +( (dataSizeSum - remainingData) / dataSizeSum * 100).ToString("00.00") + "%", portState.Downloading);
                        else
                            reportStatus(deviceId, "Progress : invalid data size", portState.Downloading);

                        // Chunk offset is currentPtr * 200, and the last chunk takes the
                        // remainder, so 450 bytes go as 200, 200, 50. Empty data still runs once
                        // with a zero-byte write, which counts as success.
                        System.Array.Copy(data[i], currentPtr * max_buffer_size, buf, 0, Math.Min(max_buffer_size, data[i].Length - currentPtr * max_buffer_size));
                        // A short write leaves currentPtr unchanged, so the same chunk is sent
                        // again.
                        ushort currentSize = fileManager.FileWrite(buf, 1, (ushort)Math.Min(max_buffer_size, data[i].Length - currentPtr * max_buffer_size), hFile);

                        //on error
                        if (currentSize != Math.Min(max_buffer_size, data[i].Length - currentPtr * max_buffer_size))
                        {
                            if (nTryBeforeException <= 0)
                            {
                                reportStatus(deviceId, "Error during downloading", portState.DownloadingError);
                                // break ends only this file. The handle is still closed and later
                                // files are still attempted.
                                deviceStates[deviceId] = portState.DownloadingError;

                                break;
                            }
                            else
                            {
                                nTryBeforeException--;
                            }
                        }

                        //on sucess
                        else
                        {
                            // Progress counts only bytes the file manager confirmed.
                            remainingData = remainingData - currentSize;
                            currentPtr++;
                        }

                    }
                    while ((currentPtr * max_buffer_size) < data[i].Length);

                    fileManager.FileClose(hFile);
                    
                }

                else
                {
                    reportStatus(deviceId, "Error during downloading", portState.DownloadingError);
                    deviceStates[deviceId] = portState.DownloadingError;
                    
                }
            }
            // Any file error earlier in this run suppresses the completion message. Apart from
            // errors, reported states go only to subscribers and do not change deviceStates.
            if (deviceStates[deviceId] != portState.DownloadingError)
                reportStatus(deviceId, "Download completed", portState.Open);

        }

        private void reportStatus(int deviceId, string msg, portState state)
        {
            // This runs on download worker threads, so Windows Forms handlers must marshal to the
            // UI thread before touching controls.
            onNewMsg.Invoke(deviceId, msg, state);
        }

        private Dictionary<int, Thread> threadList ;
        //download data into flash for N device
        public void TransfertDataToDevices(List<byte[]> data, List<string> files)
        {
            // Each call replaces the previous list of download threads.
            threadList = new Dictionary<int, Thread>();
            
            // One thread is started per device not in NotOpen or ConnectError. All threads share
            // the same data and files lists.
            for (int i = 0; i < deviceStates.Count; i++)
            {
                if (deviceStates[i] == portState.ConnectError || deviceStates[i] == portState.NotOpen)
                {
                    continue; //we don't want to download on un open device
                }
                //we need a local int to provide to the thrad
                //if we use i inside the lamda
                // i will stay a reference and the different thread will 
                // "see" i change , and a single thread will be executed several time
                // with differents param
                int localI = i;
                ThreadStart ts = delegate { tranferDataToOneDevice(localI, data, files); };
                Thread downloadThread = new Thread(ts);
                downloadThread.Start();
                threadList.Add(localI, downloadThread);

            }
            
            // The caller is blocked until every device thread has ended.
            foreach (Thread th in threadList.Values)
            {
                th.Join();
            }
        }
    }
}
