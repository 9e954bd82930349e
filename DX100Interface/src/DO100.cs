/*
 * Keeps a cached copy of a 16-channel output device's state and exchanges it over the shared
 * DX100_IF link. Each public Read or Write method stores the caller's callback in cbfResp and
 * installs its own private CBF_ handler on dxif. It then builds a Modbus RTU, Modbus ASCII or text
 * frame according to dxif.comm.protocol and sends it with writePort. When dxif reports back, the
 * matching handler either decodes dxif.comm.iDat or commits the pending value kept in wdo_ch,
 * wdo_val or pending_ht, and then forwards the report to cbfResp. cbfResp, the pending fields and
 * the receive handler are shared, so only one request may be in flight at a time, and a second call
 * before the first reply replaces the handler.
 */
using System;

namespace DX100Interface
{
    public class DO100
    {
        private const int NUM_DO = 16;
        public string sn;
        public string hw;
        public string fw;
        public string FWs
        {
            // Joins FW[0] to FW[2] with dots and adds a prefix only for type 0x44, so an 'S' type
            // version prints with no letter.
            get
            {
                if (FW[3] == 0x44) //if D type, need to prefix 'D'
                    return "D" + FW[0].ToString() + "." + FW[1].ToString() + "." + FW[2].ToString();
                else
                    return FW[0].ToString() + "." + FW[1].ToString() + "." + FW[2].ToString();
            }
            // Stores the raw text in fw and sets the type code from a capital 'S' or 'D' anywhere
            // in it, leaving FW[3] unchanged when neither appears. It then strips that letter,
            // splits on '.', and takes the numbers from the second to fourth fields, so "x.1.2.3"
            // gives FW 1, 2, 3. Any parse or index exception is swallowed, and whatever was
            // already assigned stays.
            set
            {
                try{
                fw = value;                        
                String[] strArr;
                if (value.IndexOf('S') != -1)
                {
                    strArr = value.Replace("S", "").Split('.');
                    FW[3] = 0x53;
                }
                else if (value.IndexOf('D') == -1)// if no D prefix
                {
                    strArr = value.Split('.');
                }
                else
                {
                    strArr = value.Replace("D", "").Split('.');
                    FW[3] = 0x44;
                }
                    FW[0] = Convert.ToInt16(strArr[1]); FW[1] = Convert.ToInt16(strArr[2]); FW[2] = Convert.ToInt16(strArr[3]); 
                }
                catch
                {
                }
                }
        }
        /// <summary>
        /// Spreads the low arr.Length bits of val over arr, bit i going to arr[i] as 0 or 1. For
        /// val 0x0005 this gives arr[0]=1, arr[2]=1 and zeros elsewhere, and higher bits are
        /// ignored.
        /// </summary>
        private void splitToarray(ref int [] arr, uint val) {
            int filter = 1;
            for (int i = 0; i < arr.Length; i++)
            {
                if ((val & filter) == filter)
                    arr[i] = 1;
                else
                    arr[i] = 0;
                filter = filter << 1;
            }
        }
       	/// <summary>
       	/// Version numbers sit in slots 0 to 2 and the type code in slot 3; FWs reads and writes
       	/// them.
       	/// </summary>
       	public int[] FW = new int[] { 0, 0, 0, 0x2D};
        
        private DX100_IF.CallBackFunc cbfResp;
        private DX100_IF dxif;
        /// <summary>
        /// Bitmask of output states, where bit i is channel i, mirrored in do_arr. Every writer in
        /// this class updates both, so do_val and GetDO agree.
        /// </summary>
        private uint _do; //DO variables
        private Built_In_Function bFunc = new Built_In_Function();
        /// <summary>
        /// do_arr and mode_arr hold 0/1 copies of the bits of _do and _do_mode. ht_do holds the
        /// hold times read by ReadMode or confirmed by WriteMode.
        /// </summary>
        private int [] do_arr = new int[NUM_DO];
        private int [] mode_arr = new int[NUM_DO];
        private int[] ht_do = new int[NUM_DO];
        /// <summary>
        /// Holds the target of the pending write until its reply, so the cache changes only when
        /// the device confirms the write.
        /// </summary>
        private int wdo_ch;
        private uint wdo_val;
        /// <summary>
        /// Hold times sent by WriteMode, which CBF_WriteMode copies into ht_do on success.
        /// </summary>
        private int[] pending_ht = new int[NUM_DO];
        private uint _do_mode;
        /// <summary>
        /// Leaves dxif null, so the Read and Write methods need an instance made with the DX100_IF
        /// constructor.
        /// </summary>
        public DO100()
        {
            do_val = 0;
            do_mode = 0;
        }
        public DO100(DX100_IF commIF)
        {
            dxif = commIF;
        }
        
        public uint do_val
        {
            get
            {
                return _do;
            }
            set
            {
                _do = value;
                splitToarray(ref do_arr, _do);
            }
        }
        public uint do_mode
        {
            get
            {
                return _do_mode;
            }
            set
            {
                _do_mode = value;
                splitToarray(ref mode_arr, _do_mode);
            }
        }
        /// <summary>
        /// idx must be 0 to 15; any other value throws IndexOutOfRangeException.
        /// </summary>
        public int GetDO(int idx) { return do_arr[idx]; }
        public int GetDOMode(int idx) { return mode_arr[idx]; }
        public int GetHT(int idx) { return ht_do[idx]; }
        /// <summary>
        /// These private overloads replace a whole mask from a reply, whereas the public (int, int)
        /// overloads change a single bit in place.
        /// </summary>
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
        /// Sets or clears bit idx of the mode mask and its array entry, treating any non-zero val
        /// as 1. Only the local cache changes; nothing is sent.
        /// </summary>
        public void SetDOMode(int idx, int val)
        {
            uint filter = 1;
            if (val == 0)
            {
                mode_arr[idx] = 0;
                _do_mode &= ~(filter << idx);
            }
            else
            {
                mode_arr[idx] = 1;
                _do_mode |= filter << idx;
            }
        }
        /// <summary>
        /// Any non-zero val switches the channel on in the cache only. For idx 3 and val 1, _do
        /// gains 0x0008.
        /// </summary>
        public void SetDO(int idx, int val)
        {
            uint filter = 1;
            if (val == 0)
            {
                do_arr[idx] = 0;
                _do &= ~(filter << idx);
            }
            else
            {
                do_arr[idx] = 1;
                _do |= filter << idx;
            }
        }
        #region Discrete Output Read Function with ZALDEDOR Syntax
        /// <summary>
        /// Requests the 16 output states: in Modbus modes a read-coil request for coils 0 to 15, in
        /// text mode the RDOH command. An unknown protocol only sets a message on dxif.rep and
        /// returns, without sending anything or calling cbf.
        /// </summary>
        public void ReadDO(int sID, DX100_IF.CallBackFunc cbf)
        {
            //0 : RTU, 1 : ASCII mode package
            ModbusProtocol mdp = new ModbusProtocol();
            cbfResp = cbf;
            // This must come before writePort, because writePort captures the receive handler for
            // the transaction.
            dxif.SetReceiveCBF(new DX100_IF.CallBackFunc(CBF_ReadDO));
            switch (dxif.comm.protocol)
            {
                case CommStruct.RTU:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID, ModbusProtocol.MODBUS_FUNCTION.READ_COIL, 0, NUM_DO);
                    dxif.comm.txDat = mdp.packModbusRTU(dxif.mfra);
                    break;
                case CommStruct.ASCII:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID, ModbusProtocol.MODBUS_FUNCTION.READ_COIL, 0, NUM_DO);
                    dxif.comm.txDat = mdp.packModbusASCII(dxif.mfra);
                    break;
                case CommStruct.ZALDEDOR:
                    // The slave ID goes out as two uppercase hex digits, so 10 becomes "0A".
                    dxif.comm.txDat = System.Text.Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "RDOH", "", false));
                    break;
                default:
                    dxif.rep.Message = "Error : Selected protocol is not define.";
                    return;
            }
            // With clearLog true, writePort empties the traffic log first, so the log holds only
            // this exchange.
            dxif.writePort(dxif.comm.txDat, 0, true);
        }
        /// <summary>
        /// Updates the cache only when the report is Complete. The caller's callback still receives
        /// every report, failed ones included.
        /// </summary>
        private void CBF_ReadDO(object par1)
        {
            clsReport report = (clsReport)par1;
            if (report.State == clsReport.enmState.Complete)
            {
                string str;
                switch (dxif.comm.protocol)
                {
                    case CommStruct.RTU:
                    case CommStruct.ASCII:
                        // Reads the two coil bytes as a host-order 16-bit value. Assigning
                        // do_val also refreshes do_arr.
                        do_val = BitConverter.ToUInt16(dxif.comm.iDat, 0);
                        break;
                    case CommStruct.ZALDEDOR:
                        str = System.Text.Encoding.ASCII.GetString(dxif.comm.iDat);
                        // Parses the text reply as hex. For example, "00A5" gives 0x00A5, which
                        // turns on channels 0, 2, 5 and 7.
                        SetDO(Convert.ToUInt16(str, 16));
                        break;
                }
            }
            if (cbfResp != null) cbfResp(report);
        }
        #endregion
        #region Discrete Output Write Function with ZALDEDOR Syntax
        /// <summary>
        /// Writes all 16 outputs at once from the low 16 bits of hex. For hex 0x1234 the Modbus
        /// data is {0x34, 0x12}, low byte first, and the text command carries "FFFF,1234", a full
        /// mask followed by the value. The cache is left alone until CBF_WriteDOs sees a Complete
        /// reply.
        /// </summary>
        public void WriteDOs(int sID, DX100_IF.CallBackFunc cbf, int hex)
        {
            //0 : RTU, 1 : ASCII mode package
            ModbusProtocol mdp = new ModbusProtocol();
            byte[] buffer = new byte[2];

            buffer[0] = (byte)(hex & 0xFF);
            buffer[1] = (byte)((hex & 0xFF00) >> 8);
            wdo_val = (uint)hex;

            //verified reponse function 
            cbfResp = cbf;
            dxif.SetReceiveCBF(new DX100_IF.CallBackFunc(CBF_WriteDOs));
            switch (dxif.comm.protocol)
            {
                case CommStruct.RTU:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID, ModbusProtocol.MODBUS_FUNCTION.FORCE_MULTI_COIL, 0, NUM_DO, buffer);
                    dxif.comm.txDat = mdp.packModbusRTU(dxif.mfra);
                    break;
                case CommStruct.ASCII:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID, ModbusProtocol.MODBUS_FUNCTION.FORCE_MULTI_COIL, 0, NUM_DO, buffer);
                    dxif.comm.txDat = mdp.packModbusASCII(dxif.mfra);
                    break;
                case CommStruct.ZALDEDOR:
                    dxif.comm.txDat = System.Text.Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "WDOX", "FFFF," + hex.ToString("X4"), false));
                    break;
                default:
                    dxif.rep.Message = "Error : Selected protocol is not define.";
                    return;
            }			
            dxif.writePort(dxif.comm.txDat, 0,true);
        }
        private void CBF_WriteDOs(object par)
        {
            clsReport report = (clsReport)par;
            if (report.State == clsReport.enmState.Complete)
            {
                SetDO(wdo_val);
            }
            if (cbfResp != null) cbfResp(report);
        }
        /// <summary>
        /// Switches channel ch on for any non-zero val, or off for zero, and updates the cache only
        /// after the reply.
        /// </summary>
        public void WriteDO(int sID, DX100_IF.CallBackFunc cbf, int ch, int val)
        {
                //0 : RTU, 1 : ASCII mode package
            ModbusProtocol mdp = new ModbusProtocol();
            wdo_ch = ch;
            wdo_val = (uint)val;
            
            // A Modbus single-coil write carries 0xFF00 for on and 0 for off. The caller's own
            // value has already been saved in wdo_val.
            if (val != 0) val = 0xFF00; //for RTU, ASCII
            //verified reponse function 
            cbfResp = cbf;
            dxif.SetReceiveCBF(new DX100_IF.CallBackFunc(CBF_WriteDO));
            switch (dxif.comm.protocol)
            {
                case CommStruct.RTU:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID, ModbusProtocol.MODBUS_FUNCTION.FORCE_COIL, ch, val);
                    dxif.comm.txDat = mdp.packModbusRTU(dxif.mfra);
                    break;
                case CommStruct.ASCII:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID, ModbusProtocol.MODBUS_FUNCTION.FORCE_COIL, ch, val);
                    dxif.comm.txDat = mdp.packModbusASCII(dxif.mfra);
                    break;
                case CommStruct.ZALDEDOR:
                    // Text mode sends a mask with only bit ch set, followed by the new value under
                    // that mask. Channel 3 on gives "0008,0008", and off gives "0008,0000".
                    int filter = 1;
                    filter <<= ch;
                    if (val != 0) val = filter;
                    dxif.comm.txDat = System.Text.Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "WDOX", filter.ToString("X4") + ',' + val.ToString("X4"), false));
                    break;
                default:
                    dxif.rep.Message = "Error : Selected protocol is not define.";
                    return;
            }
            dxif.writePort(dxif.comm.txDat, 0, true);
        }
        private void CBF_WriteDO(object par)
        {
            clsReport report = (clsReport)par;
            if (report.State == clsReport.enmState.Complete)
            {
                // wdo_val is the caller's original value, so any non-zero value sets the bit.
                SetDO(wdo_ch, (int)wdo_val);
            }
            if (cbfResp != null) cbfResp(report);
        }

        #endregion

        #region Mode Read/Write function
        /// <summary>
        /// Requests the mode mask and all 16 hold times in one exchange: 17 holding registers from
        /// address 0 in Modbus modes, or the REE command with a fixed data field in text mode.
        /// </summary>
        public void ReadMode(int sID, DX100_IF.CallBackFunc cbf)
        {
            //0 : RTU, 1 : ASCII mode package
            ModbusProtocol mdp = new ModbusProtocol();
            cbfResp = cbf;
            dxif.SetReceiveCBF(new DX100_IF.CallBackFunc(CBF_ReadMode));
            switch (dxif.comm.protocol)
            {
                case CommStruct.RTU:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID, ModbusProtocol.MODBUS_FUNCTION.READ_HOLDING, 0, 17);
                    dxif.comm.txDat = mdp.packModbusRTU(dxif.mfra);
                    break;
                case CommStruct.ASCII:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID, ModbusProtocol.MODBUS_FUNCTION.READ_HOLDING, 0, 17);
                    dxif.comm.txDat = mdp.packModbusASCII(dxif.mfra);
                    break;
                case CommStruct.ZALDEDOR:
                    dxif.comm.txDat = System.Text.Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "REE", "00000022", false));
                    break;
                default:
                    dxif.rep.Message = "Error : Selected protocol is not define.";
                    return;
            }
            dxif.writePort(dxif.comm.txDat, 0,true);
        }

        private void CBF_ReadMode(object par1)
        {
            clsReport report = (clsReport)par1;
            if (report.State == clsReport.enmState.Complete)
            {
                string str;
                switch (dxif.comm.protocol)
                {
                    case CommStruct.RTU:
                    case CommStruct.ASCII:
                        // The 34 bytes are 17 registers. Bytes 0-1 are the mode mask, and then two
                        // bytes per channel give its hold time, read as signed 16-bit in host byte
                        // order. Any other length turns the report into an Error, which is still
                        // passed on to cbfResp.
                        if (dxif.comm.iDat.Length == 34)
                        {
                            byte[] output_val = new byte[2];
                            Array.Copy(dxif.comm.iDat, output_val, 2);
                            uint val_mode = BitConverter.ToUInt16(output_val, 0);
                            for (int i = 0; i < NUM_DO; i++)
                            {
                                Array.ConstrainedCopy(dxif.comm.iDat, i * 2 + 2, output_val, 0, 2);
                                ht_do[i] = BitConverter.ToInt16(output_val, 0);
                            }
                            SetDOMode(val_mode);
                        }
                        else report.State = clsReport.enmState.Error;
                        break;
                    case CommStruct.ZALDEDOR:
                        str = System.Text.Encoding.ASCII.GetString(dxif.comm.iDat);
                        // The text reply must be exactly 70 characters. The first 4 hex digits are
                        // the mode mask, and channel i's hold time is the 4 digits starting at
                        // i*4+4, so channel 0 uses characters 4 to 7.
                        if (str.Length == 70)
                        {
                            uint val_mode = bFunc.hex2uint(str.Substring(0, 4));
                            for (int i = 0; i < NUM_DO; i++)
                            {
                                ht_do[i] = bFunc.hex2int(str.Substring(i*4+4,4));
                            }
                            SetDOMode(val_mode);
                        }
                        else report.State = clsReport.enmState.Error;
                        break;
                }
            }
            if (cbfResp != null) cbfResp(report);
        }

        /// <summary>
        /// Writes the mode mask and 16 hold times taken from val, which needs at least 16 entries.
        /// Each hold time is a single byte, sent as the low byte of a register with a zero high
        /// byte, so only 0 to 255 can be set this way.
        /// </summary>
        public void WriteMode(int sID, DX100_IF.CallBackFunc cbf, int mode, byte [] val)
        {
            //0 : RTU, 1 : ASCII mode package
            ModbusProtocol mdp = new ModbusProtocol();
            // The buffer has two bytes for the mode, low byte first, then two bytes per channel,
            // 34 in all.
            byte[] buffer = new byte[34];
            buffer[0] = (byte)(mode & 0xFF);
            buffer[1] = (byte)((mode & 0xFF00) >> 8);
            for (int i = 0,j=2; i < NUM_DO; i++)
            {
                pending_ht[i] = val[i];
                buffer[j++] = val[i];//lower use
                buffer[j++] = 0;//upper used
            }
            // The new mask, together with pending_ht, is committed by CBF_WriteMode only after a
            // Complete reply.
            wdo_val = (uint)mode;
            //verified reponse function 
            cbfResp = cbf;
            dxif.SetReceiveCBF(new DX100_IF.CallBackFunc(CBF_WriteMode));
            switch (dxif.comm.protocol)
            {
                case CommStruct.RTU:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID, ModbusProtocol.MODBUS_FUNCTION.PRESET_MULTIPLE_REGISTER, 0, 17, buffer);
                    dxif.comm.txDat = mdp.packModbusRTU(dxif.mfra);
                    break;
                case CommStruct.ASCII:
                    dxif.mfra = new ModbusProtocol.MODBUS_FRAME(ModbusProtocol.MODBUS_OP_MODE.SLAVE, sID, ModbusProtocol.MODBUS_FUNCTION.PRESET_MULTIPLE_REGISTER, 0, 17, buffer);
                    dxif.comm.txDat = mdp.packModbusASCII(dxif.mfra);
                    break;
                case CommStruct.ZALDEDOR:
                    // The text data is the mode as 4 hex digits followed by val converted by
                    // byteArr2hex with width 4, placed after the same fixed prefix that ReadMode
                    // uses.
                    string str = bFunc.int2hex(mode, 4);            
                    str += bFunc.byteArr2hex(val, 4);   
                    dxif.comm.txDat = System.Text.Encoding.ASCII.GetBytes(ZaldedorProtocol.zaldedorPack(sID.ToString("X2"), "WEE", "00000022" + str, true));
                    break;
                default:
                    dxif.rep.Message = "Error : Selected protocol is not define.";
                    return;
            }
            dxif.writePort(dxif.comm.txDat, 0, true);
        }
        /// <summary>
        /// On success the cache takes the mask and hold times that were sent, not values read back
        /// from the device.
        /// </summary>
        private void CBF_WriteMode(object par)
        {
            clsReport report = (clsReport)par;
            if (report.State == clsReport.enmState.Complete)
            {
                SetDOMode(wdo_val);
                for (int i = 0; i < NUM_DO; i++) ht_do[i] = pending_ht[i];
            } 
            if (cbfResp != null) cbfResp(report);
        }
        #endregion
    }
}
