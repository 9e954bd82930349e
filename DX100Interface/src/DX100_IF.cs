/*
 * Runs one request/response exchange at a time over a SerialPort and hands the outcome to a
 * callback as a clsReport. writePort or the register commands put the frame in comm.txDat, and
 * SendData then flushes stale input, logs the frame, sets the state to SendingCommand, starts the
 * response timer timSer and writes. serPort_DataReceived appends each chunk to comm.rxDat and
 * restarts timSer. It ends the frame either by a silent gap through timRTU for Modbus RTU or by
 * matching comm.endbyte_array at the tail for the other protocols, and then calls ReceiveData.
 * ReceiveData decodes rxDat into comm.iDat, fills rep and invokes comm.cbfRecv, while timSer_Tick
 * reports a timeout or a partial frame instead; the serial event and both timers run on
 * thread-pool threads and share comm, rep and mfra.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;

namespace DX100Interface
{
    public class DX100_IF
    {
        /// <summary>
        /// Holds the link settings and the buffers of the current exchange. Protocol 0 is Modbus
        /// RTU, 1 is Modbus ASCII and 2 is the text protocol. rxDat collects raw reply bytes, iDat
        /// the decoded payload, txDat the last frame sent, and debug the log lines.
        /// </summary>
        public class COMMOBJ
        {
            public string port;
            public int baud;
            public int protocol;
            public int databits;
            public Parity parity;
            public StopBits stopbits;
            public Boolean regMode;
            public int mtu;//packet size
            public int timeout;
            public int sID;//default 0
            public byte[] iDat;
            public byte[] rxDat;
            public byte[] txDat;
            /// <summary>
            /// Bytes that end a reply in ASCII and text modes. It is null for RTU, whose frames end
            /// by silence.
            /// </summary>
            public byte[] endbyte_array;
            /// <summary>
            /// The callback for the current exchange, copied from cbfExt by writePort.
            /// </summary>
            public DX100_IF.CallBackFunc cbfRecv;
            public List<string> debug;
            /// <summary>
            /// Defaults to the text protocol at 57600 baud with a 3000 ms response timeout.
            /// </summary>
            public COMMOBJ()
            {
                port = "";
                baud = 57600;
                protocol = CommStruct.ZALDEDOR;
                timeout = 3000;
                sID = 0;
                mtu = 512;
                regMode = false;
                debug = new List<string>();
            }

            /// <summary>
            /// Drops the three buffers only; settings and the log stay.
            /// </summary>
            public void Clear()
            {
                rxDat = null;
                iDat = null;
                txDat = null;
            }
        }
        public class ObjectSendOut
        {
            public int type;
            public byte[] outData;
            public DX100_IF.CallBackFunc cbFunc;

            public ObjectSendOut(int ty, byte[] odat, DX100_IF.CallBackFunc cbf)
            {
                type = ty;
                outData = odat;
                cbFunc = cbf;
            }
        }
        public clsReport rep = new clsReport();
        public COMMOBJ comm = new COMMOBJ();
        public ModbusProtocol modbus = new ModbusProtocol();
        public ModbusProtocol.MODBUS_FRAME mfra;
        public ZaldedorProtocol wisptc = new ZaldedorProtocol();
        private Built_In_Function bFunc = new Built_In_Function();
        /// <summary>
        /// Holds a single handler, because SetReceiveCBF and the constructor both null it before
        /// adding one.
        /// </summary>
        private event CallBackFunc cbfExt;
        private SerialPort serPort = new SerialPort();
        /// <summary>
        /// Inter-frame silence in ms for RTU, 50 until SetPort recomputes it. timRTU.Interval is
        /// taken from this value in Initdx100.
        /// </summary>
        private int RTU_TIMEOUT = 50;
        /// <summary>
        /// timSer bounds the whole response and is restarted by each received chunk, while timRTU
        /// detects the end of an RTU frame.
        /// </summary>
        private System.Timers.Timer timSer = new System.Timers.Timer();
        private System.Timers.Timer timRTU = new System.Timers.Timer();

        public enum ReadPortMode
        {
            ZALDEDOR_DATA, ZALDEDOR_REG, BYTE_ARRAY
        }
        private void Initdx100()
        {
            // Both timers are one-shot, so each Start leads to at most one Elapsed call.
            timSer.AutoReset = false;
            timSer.Elapsed += new ElapsedEventHandler(timSer_Tick);
            timRTU.Interval = RTU_TIMEOUT;
            timRTU.AutoReset = false;
            timRTU.Elapsed += new ElapsedEventHandler(timCTO_RTU_Tick);
            serPort.DataReceived += new SerialDataReceivedEventHandler(serPort_DataReceived);
        }
        public DX100_IF()
        {
            Initdx100();
        }

        // user defined function to update progress bar
        public delegate void UpdateProgress(int val);
        // user defined call back function that receives packet and communication status

        public delegate void CallBackFunc(clsReport Report);
        /// <summary>
        /// Installs cbf as the receive callback and stores the port settings. The port itself opens
        /// only when OpenPort is called.
        /// </summary>
        public DX100_IF(string port, int protocol, int baudrate, int timeout, CallBackFunc cbf, UpdateProgress prg = null)
        {
            Initdx100();
            cbfExt = null;
            cbfExt += new CallBackFunc(cbf);
            SetPort(port, protocol, baudrate, timeout);
        }
        /// <summary>
        /// Replaces the handler rather than adding one. The change takes effect at the next
        /// writePort, which copies it into comm.cbfRecv.
        /// </summary>
        public void SetReceiveCBF(CallBackFunc cbf)
        {
            cbfExt = null;
            cbfExt += new CallBackFunc(cbf);
        }
        public void SetProgressCBF(UpdateProgress prg)
        {
        }
        /// <summary>
        /// Stores the settings used by later exchanges. Only while the port is closed does it also
        /// apply them to serPort, with 8 data bits, no parity and one stop bit; on an open port
        /// only comm changes.
        /// </summary>
        public void SetPort(string port, int protocol, int baudrate, int timeout)
        {
            comm.port = port;
            comm.baud = baudrate;
            comm.protocol = protocol;
            comm.timeout = timeout;
            // Computes 3.5 character times in ms at 10 bits per character, plus 1, truncated. At
            // 9600 baud that is 1000/960*3.5+1 = 4.6, so 4.
            RTU_TIMEOUT = (int)((1.0 / (baudrate / 10.0) * 3.5 * 1000) + 1.0);
            switch (protocol)
            {
                case CommStruct.RTU: comm.endbyte_array = null; break;
                case CommStruct.ASCII: comm.endbyte_array = new byte[2];
                    comm.endbyte_array[0] = Convert.ToByte('\r');
                    comm.endbyte_array[1] = Convert.ToByte('\n');
                    break;
                case CommStruct.ZALDEDOR:
                    comm.endbyte_array = new byte[1];
                    comm.endbyte_array[0] = Convert.ToByte('\r');
                    break;
            }
            if (!serPort.IsOpen)
            {
                serPort.PortName = comm.port; 
                serPort.BaudRate = comm.baud;
                serPort.DataBits = 8;
                serPort.Parity = System.IO.Ports.Parity.None;
                serPort.StopBits = System.IO.Ports.StopBits.One;
            }
        }
        /// <summary>
        /// Works like the other overload, but with the caller's data bits, parity and stop bits.
        /// </summary>
        public void SetPort(string port, int protocol, int baudrate,int bits, Parity par, StopBits stop, int timeout)
        {
            comm.port = port;
            comm.baud = baudrate;
            comm.databits = bits;
            comm.parity = par;
            comm.stopbits = stop;
            comm.protocol = protocol;
            comm.timeout = timeout;
            RTU_TIMEOUT = (int)((1.0 / (baudrate / 10.0) * 3.5 * 1000) + 1.0);
            switch (protocol)
            {
                case CommStruct.RTU: comm.endbyte_array = null; break;
                case CommStruct.ASCII:
                    comm.endbyte_array = new byte[2];
                    comm.endbyte_array[0] = Convert.ToByte('\r');
                    comm.endbyte_array[1] = Convert.ToByte('\n');
                    break;
                case CommStruct.ZALDEDOR:
                    comm.endbyte_array = new byte[1];
                    comm.endbyte_array[0] = Convert.ToByte('\r');
                    break;
            }
            if (!serPort.IsOpen)
            {
                serPort.PortName = comm.port;
                serPort.BaudRate = comm.baud;
                serPort.DataBits = comm.databits;
                serPort.Parity = comm.parity;
                serPort.StopBits = comm.stopbits;
            }
        }
        public void OpenPort()
        {
            serPort.Open();
        }
        public void ClosePort()
        {
            serPort.Close();
        }
        /// <summary>
        /// Runs on a serial-port thread for each chunk. It reads everything buffered and appends it
        /// to comm.rxDat, starting a new array for the first chunk.
        /// </summary>
        private void serPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            int byteCnt = serPort.BytesToRead;
            byte[] buf = new byte[byteCnt];
            serPort.Read(buf, 0, byteCnt);
            rep.intCnt++;
            if (comm.rxDat == null) {
                comm.rxDat = buf;
            }
            else
            {
                int len = comm.rxDat.Length;
                Array.Resize(ref comm.rxDat, byteCnt + len);
                Array.ConstrainedCopy(buf, 0, comm.rxDat, len, byteCnt);
            }

            // Restarting timSer makes the response timeout count from the latest byte instead of
            // from the send.
            timSer.Stop();
            timSer.Start(); //re-calculate timeout
  
            // RTU has no terminator, so every chunk restarts timRTU. The frame counts as complete
            // once no byte has arrived for that interval.
            if (comm.protocol == CommStruct.RTU)
            {
                timRTU.Stop();
                timRTU.Start();
            }
            else
            {
                // Compares the last endbyte_array.Length bytes of rxDat with the terminator and
                // returns to wait for more on any mismatch. A Modbus ASCII reply must end in CR LF
                // and a text reply in CR. An empty terminator treats every chunk as complete.
                if (comm.endbyte_array.Length != 0)
                {
                    if (comm.endbyte_array.Length > comm.rxDat.Length) return;
                    int i = 0;
                    int J = comm.rxDat.Length - comm.endbyte_array.Length;
                    for (int h = 0; h < comm.endbyte_array.Length; h++)
                    {
                        if (comm.endbyte_array[i++] != comm.rxDat[J++])// if !EOP
                        {
                            return;
                        }
                    }
                }
                // Stopping timSer here keeps the response timer from running on after the frame
                // has ended.
                timSer.Stop();
                timSer.Enabled = false;
                ReceiveData();
            }
        }

        /// <summary>
        /// Fires when no complete reply has arrived within the timeout. With some bytes in rxDat it
        /// reports a frame error, and with none a plain timeout. It then logs and calls
        /// comm.cbfRecv, the callback captured by the latest writePort.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void timSer_Tick(object sender, EventArgs e)
        {
            // A tick behind a restarted timer, or after the reply was reported, reports nothing.
            if (timSer.Enabled || ((rep.State != clsReport.enmState.SendingCommand) && (rep.State != clsReport.enmState.ReceivingData)))
                return;
            String strDate = DateTime.Now.ToShortDateString();
            String strTime = DateTime.Now.ToLongTimeString();
            String strlog = "RX:TMO: ";
            timSer.Enabled = false;
            if (comm.rxDat != null)
            {
                rep.FrameError();
                strlog += rep.Message;
                // The byte count is added to the log only in ASCII and text modes.
                if(comm.protocol != CommStruct.RTU)//ASCII or NORMAL
                    strlog += " | IN " + comm.rxDat.Length + " Bytes\r\n";
            }
            else
            {
                rep.TimeoutOccured();
                strlog += rep.Message + "\r\n";
            }
            comm.debug.Add(strDate + " " + strTime + " - " + strlog);
            comm.cbfRecv(rep);
        }
        // RTU mode need 3.5 bytes time for packing required
        private void timCTO_RTU_Tick(object sender, ElapsedEventArgs e)
        {
            // Disabling timSer as well stops a later timeout report for the same frame.
            timRTU.Enabled = false;
            timSer.Enabled = false;
            ReceiveData();
        }
        #region ReadPort, WritePort functions
        /// <summary>
        /// Decodes the finished frame and reports it. A reply counts as awaited only in state
        /// SendingCommand or ReceivingData; in any other state, such as after an already reported
        /// timeout, the frame is just counted and an empty entry is logged. The callback runs in
        /// every case, exceptions included.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ReceiveData()
        {
            String strDate = DateTime.Now.ToShortDateString();
            String strTime = DateTime.Now.ToLongTimeString();
            String strlog = "";
			
            try {
	            if ((rep.State != clsReport.enmState.SendingCommand) && (rep.State != clsReport.enmState.ReceivingData))
	            {
	                rep.rcvCnt++;
	                //Timeout Expired, abnormal
	            }
	            else
	            {
	                //normal operation
	                rep.State = clsReport.enmState.Complete;
	                // The report is marked Complete before decoding, and the decoding steps below
	                // may replace the state or message with an error.
	                rep.Result = clsReport.enmRegResult.Ready;
	                rep.rcvCnt++;
	                switch (comm.protocol)
	                {
	                    case CommStruct.RTU:
	                        strlog = "RX: " + bFunc.byteArr2hex(comm.rxDat, 2) + "\r\n";
                            modbus.unpackModbusRTU(ref mfra, comm.rxDat);
	                        break;
	                    case CommStruct.ASCII:
	                        strlog = "RX: " + Encoding.ASCII.GetString(comm.rxDat);
                            modbus.unpackModbusASCII(ref mfra, comm.rxDat);
	                        break;
	                    case CommStruct.ZALDEDOR:
                            // Register replies, flagged by ReadRegCmd and WriteRegCmd, go through
                            // zaldedorGetData, and its return code picks the result. 0x55 gives Ok,
                            // 0x80 Error, -1 a frame error and 0 a checksum failure. Any other
                            // code leaves the result Ready and drops the last two bytes of iDat.
                            if (comm.regMode)
                            {
                                int ret = ZaldedorProtocol.zaldedorGetData(comm.rxDat, ref comm.iDat);
                                if (ret == 0x55)
                                {
                                    rep.Result = clsReport.enmRegResult.Ok;
                                }
                                else if (ret == 0x80)
                                {
                                    rep.Result = clsReport.enmRegResult.Error;
                                }
                                else if (ret == -1)
                                {
                                    rep.errCnt++;
                                    rep.FrameError();
                                }
                                else if (ret == 0)
                                {
                                    rep.Result = clsReport.enmRegResult.CheckSumFailed;
                                }
                                else
                                {
                                    Array.Resize(ref comm.iDat, comm.iDat.Length - 2);
                                }
                            }
                            else
                            {
                                // Other text replies are unpacked into iDat, where null means the
                                // frame was invalid.
                                comm.iDat = ZaldedorProtocol.zaldedorUnpack(comm.rxDat);
                                if (comm.iDat == null)
                                {
                                    rep.errCnt++;
                                    rep.NegResp("Invalid Response : Zaldedor Frame Error");
                                }
                            }
                            strlog = "RX: " + Encoding.ASCII.GetString(comm.rxDat) + "\n";
	                        break;
	                }
	                //MODUBS Protocol part
                    if (comm.protocol == CommStruct.RTU || comm.protocol == CommStruct.ASCII)
                    {
	                    // mfra was built for the request and is filled in by unpack. A non-zero
	                    // err marks a malformed frame, and a function code of 0x80 or more is a
	                    // Modbus exception reply whose code goes into the message.
	                    if (mfra.err != ModbusProtocol.MODBUS_FRAME_ERR.NO_ERROR)
	                    {
	                        rep.errCnt++;
	                        rep.NegResp("Invalid Response : Modbus Frame Error");
	                    }
	                    else if ((int)mfra.function >= 0x80)
	                    {
	                        rep.errCnt++;
	                        rep.NegResp("");
	                        rep.Message = "Modbus Slave return an error. ErrCode=" + mfra.function.ToString("X");
	                        rep.Message += ",Exception=" + mfra.exceptionCode.ToString();
	                    }
	                    // iDat takes ret_data even after an error, so handlers check the report
	                    // state before using it.
	                    comm.iDat = mfra.ret_data;
                    }
	            }
			
            }
            catch(System.SystemException e)
            {
               // Decoding exceptions become an exception report instead of escaping the serial
               // thread.
               rep.ExceptionOccured(e.Message);
               strlog = "RX:RCV: " + rep.Message;
            }
            comm.debug.Add(strDate + " " + strTime + " - " + strlog);
            comm.cbfRecv(rep);
        }

        //timeout = 0 mean use predefined timeout value
        private void SendData(int timeout = 0)
        {
            // Sends comm.txDat. A timeout above 0 overrides comm.timeout for this exchange only,
            // and any failure is reported at once through comm.cbfRecv.
            try
            {
                // Reads and discards bytes already waiting and resets rxDat, so a late or stray
                // reply is not taken as the start of this one.
                int nBytes  = serPort.BytesToRead;
                if (nBytes > 0)
                {
                    byte[] readBuf = new byte[nBytes];
                    serPort.Read(readBuf, 0, nBytes);
                }
                comm.rxDat = null;
                string strDate, strTime, strlog;
                strDate = DateTime.Now.ToShortDateString();
                strTime = DateTime.Now.ToLongTimeString();
                strlog = "TX: ";
                if (comm.protocol == CommStruct.RTU)
                {
                    strlog += bFunc.byteArr2hex(comm.txDat,2) + "\r\n";
                }
                else if(comm.protocol == CommStruct.ASCII)
                {
                    strlog += Encoding.ASCII.GetString(comm.txDat);
                }
                else
                {
                    //regular
                    strlog += Encoding.ASCII.GetString(comm.txDat) + '\n';
                }
                comm.debug.Add(strDate + " " + strTime + " - " + strlog);
                // ReceiveData accepts a reply only while this state holds.
                rep.State = clsReport.enmState.SendingCommand;
                if (timeout > 0) timSer.Interval = timeout;
                else timSer.Interval = comm.timeout;

                // The timer starts before Write, so time spent writing counts toward the timeout.
                timSer.Enabled = true;
                serPort.Write(comm.txDat, 0, comm.txDat.Length);
            }
            catch(System.SystemException e)
            {
                rep.ExceptionOccured(e.Message);
                comm.cbfRecv(rep);
            }
        }

        /// <summary>
        /// Serves as the entry point for DO100. It captures the current receive callback, clears
        /// the log when clearLog is set, and sends outDat as given. regMode false routes text
        /// replies through zaldedorUnpack.
        /// </summary>
        public void writePort(byte[] outDat, int timeout = 0, Boolean clearLog=true)
        {
            comm.regMode = false;
            comm.cbfRecv = cbfExt;
            if(clearLog) comm.debug.Clear();
            comm.txDat = outDat;
            SendData(timeout);
        }

        /// <summary>
        /// Reads num holding registers from startAddr. In text mode the data field is the address
        /// and count as four hex digits each, so 0x10 and 2 give "00100002". Unlike writePort, it
        /// keeps both the log and the previously captured callback. An unknown protocol returns
        /// without sending.
        /// </summary>
        private void ReadRegCmd(int SlaveID, int startAddr, int num)
        {
            switch (comm.protocol)
            {
                case CommStruct.RTU:
                    mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, SlaveID, ModbusProtocol.MODBUS_FUNCTION.READ_HOLDING, startAddr, num);
                    comm.txDat = modbus.packModbusRTU(mfra);
                    break;
                case CommStruct.ASCII:
                    mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, SlaveID, ModbusProtocol.MODBUS_FUNCTION.READ_HOLDING, startAddr, num);
                    comm.txDat = modbus.packModbusASCII(mfra);
                    break;
                case CommStruct.ZALDEDOR:
                    comm.txDat = System.Text.Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(SlaveID.ToString("X2"), "RREG", startAddr.ToString("X4") + num.ToString("X4"), false));
                    break;
                default:
                    rep.Message  = "Error : Selected protocol is not define.";
                    return;
            }
            comm.regMode = true;
            SendData();
        }

        /// <summary>
        /// Writes num registers from obuf. In text mode obuf is read as ASCII text and appended
        /// after the address and count. It keeps the log and the previously captured callback, as
        /// ReadRegCmd does.
        /// </summary>
        private void WriteRegCmd(int SlaveID, int startAddr, int num, byte[] obuf)
        {
            switch (comm.protocol)
            {
                case CommStruct.RTU:
                    mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, SlaveID, ModbusProtocol.MODBUS_FUNCTION.PRESET_MULTIPLE_REGISTER, startAddr, num, obuf);
                    comm.txDat = modbus.packModbusRTU(mfra);
                    break;
                case CommStruct.ASCII:
                    mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, SlaveID, ModbusProtocol.MODBUS_FUNCTION.PRESET_MULTIPLE_REGISTER, startAddr, num, obuf);
                    comm.txDat = modbus.packModbusASCII(mfra);
                    break;
                case CommStruct.ZALDEDOR:
                    //last parameter is data block which converted from received data (ASCII)
                    string str = System.Text.Encoding.ASCII.GetString(obuf);
                    comm.txDat = System.Text.Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(SlaveID.ToString("X2"), "WREG", startAddr.ToString("X4") + num.ToString("X4") + str, true));
                    break;
                default:
                    rep.Message = "Error : Selected protocol is not define.";
                    return;
            }			
            comm.regMode = true;//for others
            SendData();
        }
        #endregion
    }
}
