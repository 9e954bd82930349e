/*
 * Reads and writes the inputs, outputs, output modes and hold times of two module types over a
 * shared DX100_IF link. Each public request stores the caller's callback and registers one of this
 * class's handlers as the link's receive callback. It then packs a Modbus RTU, Modbus ASCII or
 * ZALDEDOR frame for the chosen protocol and writes it to the port. When the reply arrives, the
 * handler updates the cached bit values only if the report's State is Complete, and then passes
 * the same clsReport on to the caller. Because the link, the saved callback and the pending write
 * values are shared, only one request per object may be in flight at a time.
 */
using System;
using System.Text;
using System.Collections.Generic;


namespace DX100Interface
{

    /// <summary>
    /// Outcome of one exchange, handed to every callback. State gives the phase the exchange
    /// reached and Result gives its outcome; the handlers in this file act on data only when State
    /// is Complete.
    /// </summary>
    public class clsReport
    {
        public enum enmRegResult
        {
            NA,Pending, Ready, SystemError, FrameError, Error, Timeout, CheckSumFailed, Ok
        }
        public enum enmState
        {
            Idle, SendingCommand, ReceivingData, Complete, Timeout, Error, Registered
        }
        /// <summary>
        /// Error, send and receive tallies; nothing in this file increments them.
        /// </summary>
        public int errCnt;
        public int sndCnt;
        public int rcvCnt;
        public int intCnt;        // interval count
        public String Message;
        public enmRegResult Result;
        public enmState State;
        public clsReport()
        {
            Message = "";
            Result = enmRegResult.NA;
            State = enmState.Idle;
            errCnt = 0;
            sndCnt = 0;
            rcvCnt = 0;
            intCnt = 0;
        }
        /// <summary>
        /// Resets all four counters, including intCnt, but keeps Message, Result and State as they
        /// are.
        /// </summary>
        public void ClearCounter()
        {
            errCnt = 0;
            sndCnt = 0;
            rcvCnt = 0;
            intCnt = 0;
        }
        /// <summary>
        /// Resets the status and three of the counters but leaves intCnt untouched, so the interval
        /// count survives a Clear.
        /// </summary>
        public void Clear()
        {
            Message = "";
            Result = enmRegResult.NA;
            State = enmState.Idle;
            errCnt = 0;
            sndCnt = 0;
            rcvCnt = 0;
        }
        internal void ExceptionOccured(String msg)
        {
            State = enmState.Error;
            Result = enmRegResult.SystemError;
            Message = msg;
        }
        internal void TimeoutOccured()
        {
            State = enmState.Timeout;
            Result = enmRegResult.Timeout;
            Message = "Timeout: Not Response";
        }
        /// <summary>
        /// Sets State to Timeout rather than Error, so code that checks only State treats a frame
        /// error as a timeout; Result is what tells the two apart.
        /// </summary>
        internal void FrameError()
        {
            State = enmState.Timeout;
            Result = enmRegResult.FrameError;
            Message = "Data Frame Error";
        }
        /// <summary>
        /// Records a negative reply from the module, with the message text supplied by the caller.
        /// </summary>
        internal void NegResp(String msg)
        {
            State = enmState.Error;
            Result = enmRegResult.Error;
            Message = msg;
        }
    }

    /// <summary>
    /// 32-input module; di_val holds the packed bitmask and di_arr the per-input 0/1 view, and both
    /// are always updated together.
    /// </summary>
    public class DI100
    {
        const int NUM_DI = 32;
        /// <summary>
        /// The first three entries are the numeric version parts; the fourth is a character code
        /// used as a tag ('S', 'D' or '-').
        /// </summary>
        public int[] FW = { 0, 0, 0, '-' };
        public string sn;
        public string hw;
        public string fw;
        /// <summary>
        /// Only the 'D' tag is printed, so an 'S' build shows as plain numbers; for example, FW
        /// {1,2,3,'D'} gives "D1.2.3".
        /// </summary>
        public string FWs
        {
            get
            {
                if (FW[3] == 'D')
                    return "D" + FW[0] + "." + FW[1] + "." + FW[2];
                else
                    return FW[0] + "." + FW[1] + "." + FW[2];
            }
            // Keeps the raw text in fw, removes one tag letter ('S' is checked first), splits on
            // dots and takes the second through fourth fields, skipping the first; "a.1.2.3" gives
            // FW {1,2,3}. Any parse error is swallowed, leaving FW with whatever entries were
            // already written, and text without a tag keeps the previous FW[3].
            set
            {
                try
                {
                    fw = value;
                    string[] arr;

                    if (value.IndexOf('S') != -1)
                    {
                        arr = value.Replace("S", "").Split('.');
                        FW[3] = 'S';
                    }
                    else if (value.IndexOf('D') != -1)
                    {
                        arr = value.Replace("D", "").Split('.');
                        FW[3] = 'D';
                    }
                    else
                        arr = value.Split('.');

                    FW[0] = Convert.ToInt16(arr[1]);
                    FW[1] = Convert.ToInt16(arr[2]);
                    FW[2] = Convert.ToInt16(arr[3]);
                }
                catch { }
            }
        }

        /// <summary>
        /// Caller callback for the current request; each new request overwrites it.
        /// </summary>
        private DX100_IF.CallBackFunc cbfResp;
        /// <summary>
        /// Common interface
        /// </summary>
        private DX100_IF dxif;
        /// <summary>
        /// Builds an object with no link, so ReadDI needs the constructor that takes a DX100_IF.
        /// </summary>
        public DI100()
        {
            di_val = 0x0;
        }

        public DI100(DX100_IF commIF)
        {
            dxif = commIF;
        }
        private uint _di;
        /// <summary>
        /// The setter also refreshes di_arr, so GetDI always matches the mask.
        /// </summary>
        public uint di_val
        {
            get { return _di; }
            set { _di = value; splitToarray(ref di_arr, _di); }
        }
        private int[] di_arr = new int[NUM_DI];

        private void SetDI(uint val)
        {
            _di = val;
            splitToarray(ref di_arr, _di);
        }
        /// <summary>
        /// Copies bit i of val into arr[i] for arr.Length bits and drops higher bits; 0x05 gives
        /// {1,0,1,0,...}.
        /// </summary>
        private void splitToarray(ref int[] arr, uint val)
        {
            uint bit = 1;
            for (int i = 0; i < arr.Length; i++)
            {
                if ((val & bit) == bit)
                    arr[i] = 1;
                else
                    arr[i] = 0;
                bit = bit << 1;
            }
        }
        /// <summary>
        /// idx must lie in 0..31; any other value throws from the array access.
        /// </summary>
        public int GetDI(int idx)
        {
            return di_arr[idx];
        }
        /// <summary>
        /// CBF_UpdDI is registered before sending so that the reply is routed to it. Modbus asks
        /// for 32 discrete inputs from address 0, and ZALDEDOR sends "RDIH" with the station as two
        /// hex digits (station 10 becomes "0A").
        /// </summary>
        public void ReadDI(int sID, DX100_IF.CallBackFunc cbf)
        {
            ModbusProtocol mbp = new ModbusProtocol();

            cbfResp = cbf;

            // Set the receive callback function
            dxif.SetReceiveCBF(this.CBF_UpdDI);     /// CallBack Function

            switch (dxif.comm.protocol)
            {
                case CommStruct.RTU:
                    //Pack frame
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                       ModbusProtocol.MODBUS_FUNCTION.READ_DISCRETE, 0, NUM_DI);
                    dxif.comm.txDat = mbp.packModbusRTU(dxif.mfra);     // prepare the frame
                    break;
                case CommStruct.ASCII:
                    //Pack frame
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                    ModbusProtocol.MODBUS_FUNCTION.READ_DISCRETE, 0, NUM_DI);
                    dxif.comm.txDat = mbp.packModbusASCII(dxif.mfra);   // prepare the frame
                    break;
                case CommStruct.ZALDEDOR:
                    dxif.comm.txDat = Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "RDIH", "", false));
                    break;
                // Sets only the message and returns without sending anything, so neither callback
                // ever fires.
                default:
                    dxif.rep.Message = "Error : Selected protocol is not define.";
                    return;
            }
            dxif.writePort(dxif.comm.txDat, 0, true);
        }

        /// <summary>
        /// Updates the cache only on a Complete report; the caller's callback runs in every case
        /// with the same report.
        /// </summary>
        private void CBF_UpdDI(object par1)
        {
            clsReport rep = (clsReport)par1;

            if (rep.State == clsReport.enmState.Complete)
            {
                String res;
                switch (dxif.comm.protocol)
                {
                    case CommStruct.RTU:
                    case CommStruct.ASCII:
                        // Reads the first four bytes of iDat as one 32-bit value in machine byte
                        // order, so the reply must hold at least four bytes.
                        SetDI(BitConverter.ToUInt32(dxif.comm.iDat, 0));
                        break;
                    case CommStruct.ZALDEDOR:
                        // The reply text is parsed as hex; "0000000F" gives 15, which turns on
                        // inputs 0 to 3.
                        res = Encoding.ASCII.GetString(dxif.comm.iDat);
                        SetDI(Convert.ToUInt32(res, 16));
                        break;
                }
            }
            // Callback from master routine!
            if (cbfResp != null)
                cbfResp(rep);
        }
    }

    /// <summary>
    /// 16-input, 8-output module that caches inputs, outputs, a per-output mode bitmask and
    /// per-output hold times. The cache changes only on Complete replies or through the local
    /// setters.
    /// </summary>
    public class DIO100
    {
        const int NUM_DI = 16;
        const int NUM_DO = 8;
        public int[] FW = { 0, 0, 0, '-' };

        public string sn;
        public string hw;
        public string fw;
        public string FWs
        {
            get
            {
                if (FW[3] == 'D')
                    return "D" + FW[0] + "." + FW[1] + "." + FW[2];
                else
                    return FW[0] + "." + FW[1] + "." + FW[2];
            }
            set
            {
                try
                {
                    fw = value;
                    string[] arr;

                    if (value.IndexOf('S') != -1)
                    {
                        arr = value.Replace("S", "").Split('.');
                        FW[3] = 'S';
                    }
                    else if (value.IndexOf('D') != -1)
                    {
                        arr = value.Replace("D", "").Split('.');
                        FW[3] = 'D';
                    }
                    else
                        arr = value.Split('.');

                    FW[0] = Convert.ToInt16(arr[1]);
                    FW[1] = Convert.ToInt16(arr[2]);
                    FW[2] = Convert.ToInt16(arr[3]);
                }
                catch { }
            }
        }
        /// <summary>
        /// Member variable
        /// </summary>
        private DX100_IF.CallBackFunc cbfResp;
        /// <summary>
        /// Queue of requests built by ReadDIO; the head entry is the one whose reply is awaited.
        /// </summary>
        private List<DX100_IF.ObjectSendOut> sndOutlist;

        /// <summary>
        /// Common interface
        /// </summary>
        private DX100_IF dxif;
        /// <summary>
        /// Hex conversion helpers used for the ZALDEDOR mode and hold-time text.
        /// </summary>
        private Built_In_Function bFunc = new Built_In_Function();
        /// <summary>
        /// Constructor
        /// </summary>
        public DIO100()
        {
            di_val = 0x00;
            do_val = 0x00;
            do_mode = 0x00;
        }

        public DIO100(DX100_IF commIF)
        {
            dxif = commIF;
        }

        /// <summary>
        /// Private Methods And Variables
        /// </summary>
        uint _di;
        uint _do;
        uint _do_mode;
        int[] di_arr = new int[NUM_DI];
        int[] do_arr = new int[NUM_DO];
        int[] mode_arr = new int[NUM_DO];
        /// <summary>
        /// Hold time for each output, filled by ReadMode or by a successful WriteMode.
        /// </summary>
        int[] ht_do = new int[NUM_DO];
        /// <summary>
        /// Pending hold times from WriteMode, copied into ht_do only when the write succeeds.
        /// </summary>
        int[] pending_ht = new int[NUM_DO];

        private void SetDI(uint val)
        {
            _di = val;
            splitToarray(ref di_arr, _di);
        }
        private void SetDO(uint val)
        {
            _do = val;
            splitToarray(ref do_arr, _do);
        }
        private void SetDOMode(uint val)
        {
            _do_mode = val;
            splitToarray(ref mode_arr, _do_mode);
        }
        /// <summary>
        /// Same bit split as in DI100: bit i goes to arr[i], and bits at or beyond arr.Length are
        /// ignored.
        /// </summary>
        private void splitToarray(ref int[] arr, uint val)
        {
            int bit = 1;
            for (int i = 0; i < arr.Length; i++)
            {
                if ((val & bit) == bit)
                    arr[i] = 1;
                else
                    arr[i] = 0;
                bit = bit << 1;
            }
        }
        /// <summary>
        /// Public accessor
        /// </summary>
        public uint di_val { get { return _di; } set { _di = value; splitToarray(ref di_arr, _di); } }
        public uint do_val { get { return _do; } set { _do = value; splitToarray(ref do_arr, _do); } }
        public uint do_mode { get { return _do_mode; } set { _do_mode = value; splitToarray(ref mode_arr, _do_mode); } }

        public int GetDI(int idx)
        {
            return di_arr[idx];
        }
        public int GetDO(int idx)
        {
            return do_arr[idx];
        }
        public int GetDOMode(int idx)
        {
            return mode_arr[idx];
        }
        public int GetHT(int idx)
        {
            return ht_do[idx];
        }
        /// <summary>
        /// Changes only the local cache and sends nothing. Any nonzero val counts as 1; idx 3 with
        /// val 5 sets 0x08 in _di. An idx outside the array throws.
        /// </summary>
        public void SetDI(int idx, int val)
        {
            uint bit = 1;
            if (val == 0)
            {
                di_arr[idx] = 0;
                _di &= ~(bit << idx);
            }
            else
            {
                di_arr[idx] = 1;
                _di |= (bit << idx);
            }
        }
        /// <summary>
        /// Local cache only; use WriteDO to switch an output on the device.
        /// </summary>
        public void SetDO(int idx, int val)
        {
            uint bit = 1;
            if (val == 0)
            {
                do_arr[idx] = 0;
                _do &= ~(bit << idx);
            }
            else
            {
                do_arr[idx] = 1;
                _do |= (bit << idx);
            }
        }
        /// <summary>
        /// Local cache only, like SetDO; WriteMode sends modes to the device.
        /// </summary>
        public void SetDOMode(int idx, int val)
        {
            uint bit = 1;
            if (val == 0)
            {
                mode_arr[idx] = 0;
                _do_mode &= ~(bit << idx);
            }
            else
            {
                mode_arr[idx] = 1;
                _do_mode |= (bit << idx);
            }
        }

        /// <summary>
        /// Public Method
        /// </summary>
        /// <param name="sID">Station ID(0~255)</param>
        /// <param name="cbf">Callback function with parameter</param>
        public void ReadDIO(int sID, DX100_IF.CallBackFunc cbf)
        {
            sndOutlist = new List<DX100_IF.ObjectSendOut>();
            cbfResp = cbf;  // Backup the callback function
            dxif.SetReceiveCBF(this.BatchSendOut);     /// CallBack Function
            switch (dxif.comm.protocol)
            {
                case CommStruct.RTU:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                        ModbusProtocol.MODBUS_FUNCTION.READ_DISCRETE, 0, NUM_DI);
                    sndOutlist.Add(new DX100_IF.ObjectSendOut(0, dxif.modbus.packModbusRTU(dxif.mfra), CBF_ReadDI));
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                        ModbusProtocol.MODBUS_FUNCTION.READ_COIL, 0, NUM_DO);
                    sndOutlist.Add(new DX100_IF.ObjectSendOut(0, dxif.modbus.packModbusRTU(dxif.mfra), CBF_ReadDO));

                    // Sends the first queued frame; every later step is driven by replies.
                    BatchSendOut("START");
                    break;
                case CommStruct.ASCII:
                    //Pack frame
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                        ModbusProtocol.MODBUS_FUNCTION.READ_DISCRETE, 0, NUM_DI);
                    sndOutlist.Add(new DX100_IF.ObjectSendOut(0, dxif.modbus.packModbusASCII(dxif.mfra), CBF_ReadDI));
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                        ModbusProtocol.MODBUS_FUNCTION.READ_COIL, 0, NUM_DO);
                    sndOutlist.Add(new DX100_IF.ObjectSendOut(0, dxif.modbus.packModbusASCII(dxif.mfra), CBF_ReadDO));

                    BatchSendOut("START");
                    break;
                case CommStruct.ZALDEDOR:
                    byte[] buf = Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "RDIH", "", false));
                    sndOutlist.Add(new DX100_IF.ObjectSendOut(0, buf, CBF_ReadDI));
                    buf = Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "RDOH", "", false));
                    sndOutlist.Add(new DX100_IF.ObjectSendOut(0, buf, CBF_ReadDO));

                    BatchSendOut("START");
                    break;
                // Nothing is queued or sent here, so the caller's callback never runs.
                default:
                    dxif.rep.Message = "Error : Selected protocol is not define.";
                    break;
            }
        }
        /// <summary>
        /// Read DI/DO from specified comm Interface
        /// </summary>
        /// <param name="commIF">Specific communication</param>
        /// <param name="sID">Station ID(0~255) </param>
        /// <param name="cbf">Callback function with parameter</param>
        public void ReadDIO(DX100_IF commIF, int sID, DX100_IF.CallBackFunc cbf)
        {
            // Rebinds the object to this link, which every later call also uses.
            dxif = commIF;
            ReadDIO(sID, cbf);
        }

        /// <summary>
        /// Both starts and advances the queue. "START" sends the head frame with true as
        /// writePort's third argument, while later frames use false. The caller receives only the
        /// last report, and a failed first step does not stop the second.
        /// </summary>
        private void BatchSendOut(object par)
        {
            if (par.GetType() == typeof(String) && (String)par == "START")
            {
                dxif.comm.txDat = sndOutlist[0].outData;
                dxif.writePort(dxif.comm.txDat, 0, true);
            }
            else
            {
                if (par.GetType() == typeof(clsReport))
                {
                    if (sndOutlist[0].cbFunc != null)
                        sndOutlist[0].cbFunc((clsReport)par);
                    // Removed only after its handler ran, so the head entry always matches the
                    // reply being handled.
                    sndOutlist.RemoveAt(0);        // remove the first element
                }
                if (sndOutlist.Count > 0)
                {
                    dxif.comm.txDat = sndOutlist[0].outData;
                    dxif.writePort(dxif.comm.txDat, 0, false);
                }
                else
                {
                    // Callback from master routine!
                    if (cbfResp != null)
                        cbfResp((clsReport)par);
                }
            }
        }
        /// <summary>
        /// Modbus takes the first two bytes of iDat as 16 input bits; ZALDEDOR parses hex, so "00FF"
        /// gives 255 and turns on inputs 0 to 7.
        /// </summary>
        private void CBF_ReadDI(object par)
        {
            clsReport rep = (clsReport)par;

            if (rep.State == clsReport.enmState.Complete)
            {
                if (dxif.comm.protocol == CommStruct.RTU || dxif.comm.protocol == CommStruct.ASCII)
                {
                    SetDI(BitConverter.ToUInt16(dxif.comm.iDat, 0));
                }
                else if (dxif.comm.protocol == CommStruct.ZALDEDOR)
                {
                    String res;
                    res = Encoding.ASCII.GetString(dxif.comm.iDat);
                    SetDI(Convert.ToUInt16(res, 16));
                }
            }
        }

        private void CBF_ReadDO(object par)
        {
            clsReport rep = (clsReport)par;

            if (rep.State == clsReport.enmState.Complete)
            {
                if (dxif.comm.protocol == CommStruct.RTU || dxif.comm.protocol == CommStruct.ASCII)
                {
                    // Eight coils fit in the first byte, with bit 0 as DO0.
                    SetDO(dxif.comm.iDat[0]);
                }
                else if (dxif.comm.protocol == CommStruct.ZALDEDOR)
                {
                    String res;
                    res = Encoding.ASCII.GetString(dxif.comm.iDat);
                    SetDO(Convert.ToUInt16(res, 16));
                }
            }
        }

        /// <summary>
        /// Sets all eight outputs from the low byte of hex; 0x81 turns on DO0 and DO7. wdo_val
        /// keeps the value so the cache is updated only after a successful reply.
        /// </summary>
        public void WriteDOs(int sID, DX100_IF.CallBackFunc cbf, int hex)
        {
            ModbusProtocol mbp = new ModbusProtocol();
            byte[] buf = { (byte)hex };

            wdo_val = (uint)hex;
            // Backup the callback function
            cbfResp = cbf;

            // Set the receive callback function
            dxif.SetReceiveCBF(this.CBF_WriteDOs);     /// CallBack Function

            switch (dxif.comm.protocol)
            {
                case CommStruct.RTU:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                        ModbusProtocol.MODBUS_FUNCTION.FORCE_MULTI_COIL, 0, NUM_DO, buf);
                    dxif.comm.txDat = mbp.packModbusRTU(dxif.mfra);    // prepare the frame
                    break;
                case CommStruct.ASCII:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                    ModbusProtocol.MODBUS_FUNCTION.FORCE_MULTI_COIL, 0, NUM_DO, buf);
                    dxif.comm.txDat = mbp.packModbusASCII(dxif.mfra);    // prepare the frame
                    break;
                case CommStruct.ZALDEDOR:
                    // For 0x81 the parameter becomes "FF,81": FF takes the place where WriteDO
                    // puts the single channel bit.
                    dxif.comm.txDat = Encoding.ASCII.GetBytes(
                        ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "WDOX", "FF," + hex.ToString("X2"), false));
                    break;
                default:
                    dxif.rep.Message = "Error : Selected protocol is not define.";
                    return;
            }
            dxif.writePort(dxif.comm.txDat, 0, true);
        }

        /// <summary>
        /// Copies the written pattern into the cache only on a Complete report; otherwise the old
        /// outputs stay cached.
        /// </summary>
        private void CBF_WriteDOs(object par)
        {
            clsReport rep = (clsReport)par;

            if (rep.State == clsReport.enmState.Complete)
            {
                SetDO(wdo_val);
            }
            // Callback from master routine!
            if (cbfResp != null)
                cbfResp(rep);
        }

        /// <summary>
        /// Pending write values shared by WriteDOs, WriteDO and WriteMode; a new write overwrites
        /// them and the receive callback, so only one write may be outstanding.
        /// </summary>
        int wdo_ch;
        uint wdo_val;
        /// <summary>
        /// ch selects output 0..7. wdo_val keeps the caller's value for the cache, while val is
        /// rewritten to 0xFF00, the value the Modbus force-single-coil function uses for ON (0
        /// means OFF).
        /// </summary>
        public void WriteDO(int sID, DX100_IF.CallBackFunc cbf, int ch, int val)
        {
            ModbusProtocol mbp = new ModbusProtocol();

            wdo_ch = ch;
            wdo_val = (uint)val;
            if (val != 0)
                val = 0xff00;

            // Backup the callback function
            cbfResp = cbf;

            // Set the receive callback function
            dxif.SetReceiveCBF(this.CBF_WriteDO);     /// CallBack Function

            switch (dxif.comm.protocol)
            {
                case CommStruct.RTU:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                        ModbusProtocol.MODBUS_FUNCTION.FORCE_COIL, ch, val);
                    dxif.comm.txDat = mbp.packModbusRTU(dxif.mfra);    // prepare the frame
                    break;
                case CommStruct.ASCII:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                    ModbusProtocol.MODBUS_FUNCTION.FORCE_COIL, ch, val);
                    dxif.comm.txDat = mbp.packModbusASCII(dxif.mfra);    // prepare the frame
                    break;
                case CommStruct.ZALDEDOR:
                    // The channel becomes a one-bit mask and the value field repeats it or stays
                    // 0, so ch 2 ON sends "04,04" and OFF sends "04,00".
                    int hex = 1 << ch;
                    if (val != 0) val = hex;
                    dxif.comm.txDat = Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "WDOX", hex.ToString("X2") + "," + val.ToString("X2"), false));
                    break;
                default:
                    dxif.rep.Message = "Error : Selected protocol is not define.";
                    return;
            }
            dxif.writePort(dxif.comm.txDat, 0, true);
        }

        /// <summary>
        /// Sets only the written channel's bit; any nonzero wdo_val turns it on.
        /// </summary>
        private void CBF_WriteDO(object par)
        {
            clsReport rep = (clsReport)par;

            if (rep.State == clsReport.enmState.Complete)
            {
                SetDO(wdo_ch, (int)wdo_val);
            }
            // Callback from master routine!
            if (cbfResp != null)
                cbfResp(rep);
        }
        /// <summary>
        /// Modbus reads 17 holding registers from address 0, which is 34 bytes: the mode word,
        /// eight hold times and eight more words this class ignores. ZALDEDOR's "REE" uses the same
        /// parameter string that WriteMode sends with "WEE".
        /// </summary>
        public void ReadMode(int sID, DX100_IF.CallBackFunc cbf)
        {
            /// Modbus ASCII/RTU common interface
            ModbusProtocol mbp = new ModbusProtocol();

            // Backup the callback function
            cbfResp = cbf;

            // Set the receive callback function
            dxif.SetReceiveCBF(this.CBF_ReadMode);     /// CallBack Function

            switch (dxif.comm.protocol)
            {
                case CommStruct.RTU:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                        ModbusProtocol.MODBUS_FUNCTION.READ_HOLDING, 0, 17);
                    dxif.comm.txDat = mbp.packModbusRTU(dxif.mfra);     // prepare the frame
                    break;
                case CommStruct.ASCII:
                    //Pack frame
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                        ModbusProtocol.MODBUS_FUNCTION.READ_HOLDING, 0, 17);
                    dxif.comm.txDat = mbp.packModbusASCII(dxif.mfra);     // prepare the frame
                    break;
                case CommStruct.ZALDEDOR:
                    //// Needn't parameter give the whole information
                    dxif.comm.txDat = Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "REE", "00000022", false));
                    break;
                default:
                    dxif.rep.Message = "Error : Selected protocol is not define.";
                    return;
            }
            dxif.writePort(dxif.comm.txDat, 0, true);
        }

        /// <summary>
        /// A reply of the wrong length sets State to Error but still calls the caller back, with
        /// the cache unchanged.
        /// </summary>
        private void CBF_ReadMode(object par1)
        {
            clsReport rep = (clsReport)par1;

            if (rep.State == clsReport.enmState.Complete)
            {
                switch (dxif.comm.protocol)
                {
                    case CommStruct.RTU:
                    case CommStruct.ASCII:
                        if (dxif.comm.iDat.Length == 34)
                        {
                            byte[] buf = new byte[2];
                            Array.Copy(dxif.comm.iDat, buf, 2);
                            // This local shadows the field; SetDOMode is what stores the value.
                            uint _do_mode = BitConverter.ToUInt16(buf, 0);
                            /// Limit reserved and following items
                            for (int i = 0; i < NUM_DO; i++)
                            {
                                // Output i's hold time lies at bytes 2+2i and 3+2i (DO3 at bytes 8
                                // and 9) and is read as a signed 16-bit value.
                                Array.ConstrainedCopy(dxif.comm.iDat, i * 2 + 2, buf, 0, 2);
                                ht_do[i] = BitConverter.ToInt16(buf, 0);
                            }
                            SetDOMode(_do_mode);
                        }
                        else
                            rep.State = clsReport.enmState.Error;
                        break;
                    case CommStruct.ZALDEDOR:
                        String res = Encoding.ASCII.GetString(dxif.comm.iDat);
                        // Needs exactly 70 characters: four hex digits for the mode, then four for
                        // each output at offset 4+4i (DO2 at 12..15); characters after the 36th
                        // are ignored.
                        if (res.Length == 70)
                        {
                            uint _do_mode = bFunc.hex2uint(res.Substring(0, 4));
                            for (int i = 0; i < NUM_DO; i++)
                            {
                                ht_do[i] = bFunc.hex2int(res.Substring(i * 4 + 4, 4));
                            }
                            SetDOMode(_do_mode);
                        }
                        else
                            rep.State = clsReport.enmState.Error;
                        break;
                }
            }
            // Callback from master routine!
            if (cbfResp != null)
                cbfResp(rep);
        }

        /// <summary>
        /// val must hold at least eight hold times, one byte each. The 34-byte block mirrors
        /// ReadMode's layout, and because every high byte is zero the hold times sent by Modbus
        /// stay within 0..255. Mode 0x0105 gives buf[0]=0x05 and buf[1]=0x01, and bytes 18..33 stay
        /// zero.
        /// </summary>
        public void WriteMode(int sID, DX100_IF.CallBackFunc cbf, int mode, byte[] val)
        {
            /// Modbus ASCII/RTU common interface
            ModbusProtocol mbp = new ModbusProtocol();
            byte[] buf = new byte[34];

            buf[0] = (byte)(mode & 0xff);
            buf[1] = (byte)((mode >> 8) & 0xff);
            for (int i = 0, j = 2; i < NUM_DO; i++)
            {
                pending_ht[i] = val[i];
                buf[j++] = val[i]; buf[j++] = 0;   // Constrain reserved data to 0x00
            }
            // wdo_val is reused here for the mode bitmask, which is applied once the write
            // succeeds.
            wdo_val = (uint)mode;

            // Backup the callback function
            cbfResp = cbf;

            // Set the receive callback function
            dxif.SetReceiveCBF(this.CBF_WriteMode);     /// CallBack Function

            switch (dxif.comm.protocol)
            {
                case CommStruct.RTU:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                        ModbusProtocol.MODBUS_FUNCTION.PRESET_MULTIPLE_REGISTER, 0, 17, buf);
                    dxif.comm.txDat = mbp.packModbusRTU(dxif.mfra);     // prepare the frame
                    break;
                case CommStruct.ASCII:
                    //Pack frame
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID,
                                        ModbusProtocol.MODBUS_FUNCTION.PRESET_MULTIPLE_REGISTER, 0, 17, buf);
                    dxif.comm.txDat = mbp.packModbusASCII(dxif.mfra);     // prepare the frame
                    break;
                case CommStruct.ZALDEDOR:
                    // The mode goes first as four hex digits, the same order CBF_ReadMode parses
                    // it back.
                    String res = bFunc.int2hex(mode, 4);    // 2byte
                    res += bFunc.byteArr2hex(val, 4);    // save 2byte for a value
                    dxif.comm.txDat = Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "WEE", "00000022" + res, true));
                    break;
                default:
                    dxif.rep.Message = "Error : Selected protocol is not define.";
                    return;
            }
            dxif.writePort(dxif.comm.txDat, 0, true);
        }


        /// <summary>
        /// Commits the new mode and the pending hold times only on success; after a failure the
        /// cache keeps the previous settings.
        /// </summary>
        private void CBF_WriteMode(object par)
        {
            clsReport rep = (clsReport)par;

            if (rep.State == clsReport.enmState.Complete)
            {
                SetDOMode(wdo_val);
                for (int i = 0; i < NUM_DO; i++) ht_do[i] = pending_ht[i];
            }
            // Callback from master routine!
            if (cbfResp != null)
                cbfResp(rep);
        }
    }
}
