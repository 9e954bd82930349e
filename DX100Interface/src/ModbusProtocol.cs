/*
 * Converts Modbus frames between a MODBUS_FRAME object and serial bytes, in RTU form (binary with
 * CRC-16) or ASCII form (hex text with an LRC byte). Each pack method builds the PDU bytes and
 * then appends its check. Each unpack method verifies the check and then hands the bytes to a PDU
 * parser. opMode picks the direction: MASTER builds replies and parses requests with start address
 * and quantity, while SLAVE builds requests and parses replies carrying a byte count or an
 * exception code. The frame object is the only state shared between these steps.
 */
using System;

namespace DX100Interface
{
    public class ModbusProtocol
    {
        public enum MODBUS_OP_MODE
        {
            MASTER,
            SLAVE
        };

        /// <summary>
        /// The unpack methods set these: FRAME_ERROR for a wrong length or layout, CHK_ERROR for a
        /// CRC or LRC mismatch, and UNKNOW_ERROR when the RTU input is null or shorter than two
        /// bytes.
        /// </summary>
        public enum MODBUS_FRAME_ERR
        {
            NO_ERROR,
            TIMEOUT,
            CHK_ERROR,
            FRAME_ERROR,
            UNKNOW_ERROR
        };

        /// <summary>
        /// Standard Modbus function codes, cast straight from the function byte. Exception replies
        /// carry the code with its high bit set, so parsing may produce values outside this list.
        /// </summary>
        public enum MODBUS_FUNCTION
        {
            READ_COIL = 0x01,
            READ_DISCRETE = 0x02,
            READ_HOLDING = 0x03,
            READ_INPUT = 0x04,
            FORCE_COIL = 0x05,
            PRESET_REGISTER = 0x06,
            FORCE_MULTI_COIL = 0x0f,
            PRESET_MULTIPLE_REGISTER = 0x10
        };

        /// <summary>
        /// One object serves for both building and parsing. Which fields matter depends on opMode
        /// and on the function code.
        /// </summary>
        public class MODBUS_FRAME
        {
            public MODBUS_OP_MODE opMode;
            public int slaveID;
            public MODBUS_FUNCTION function;
            public int exceptionCode;
            public int startAddress;
            public int quantity;
            public int nBytes;
            public int checkSum;
            public int crc16;
            /// <summary>
            /// Reply payload read by PutPDUMaster. After an unpack it holds the whole received
            /// buffer, check bytes included.
            /// </summary>
            public byte[] rawdata;
            /// <summary>
            /// Data bytes of a read reply, filled by GetPDUSlave.
            /// </summary>
            public byte[] ret_data;
            /// <summary>
            /// Write payload for functions 0x0F and 0x10, read by PutPDUSlave.
            /// </summary>
            public byte[] snd_data;
            public MODBUS_FRAME_ERR err;

            public MODBUS_FRAME(MODBUS_OP_MODE mode)
            {
                opMode = mode;
                slaveID = 0;
                function = 0;
                startAddress = 0;
                quantity = 0;
                InitFrame();
            }

            public MODBUS_FRAME(
                MODBUS_OP_MODE mode,
                int slvID,
                MODBUS_FUNCTION func,
                int start,
                int num
            )
            {
                opMode = mode;
                slaveID = slvID;
                function = func;
                startAddress = start;
                quantity = num;
                InitFrame();
            }

            public MODBUS_FRAME(
                MODBUS_OP_MODE mode,
                int slvID,
                MODBUS_FUNCTION func,
                int start,
                int num,
                byte[] rdata
            )
            {
                opMode = mode;
                slaveID = slvID;
                function = func;
                startAddress = start;
                quantity = num;
                // InitFrame nulls every buffer, so it must run before rdata is stored below.
                InitFrame();
                // Multi-write data goes where the request builder reads it; any other data is
                // treated as reply payload.
                if (func == MODBUS_FUNCTION.FORCE_MULTI_COIL
                    || func == MODBUS_FUNCTION.PRESET_MULTIPLE_REGISTER)
                    snd_data = rdata;
                else
                    rawdata = rdata;
            }

            public void InitFrame()
            {
                exceptionCode = 0;
                nBytes = 0;
                checkSum = 0;
                crc16 = 0;
                rawdata = null;
                ret_data = null;
                snd_data = null;
                err = MODBUS_FRAME_ERR.NO_ERROR;
            }
        };

        public class MODBUS_TCP_FRAME
        {
            /// <summary>
            /// Transaction ID.
            /// </summary>
            public int transID;     /* 事務處理標誌 */
            /// <summary>
            /// Protocol ID.
            /// </summary>
            public int protocolID;  /* 協議標誌    */
            /// <summary>
            /// Length.
            /// </summary>
            public int length;      /* 長度        */
            public MODBUS_FRAME pdu;
            
            public MODBUS_TCP_FRAME()
            {
                pdu = new MODBUS_FRAME(MODBUS_OP_MODE.MASTER);
                pdu.rawdata = null;
                // Marks the frame as not yet parsed successfully.
                pdu.err = MODBUS_FRAME_ERR.UNKNOW_ERROR;
            }
        };

        /// <summary>
        /// Parses a request: slave ID, function, then big-endian start address and quantity. It
        /// needs at least 6 bytes.
        /// </summary>
        private void GetPDUMaster(ref MODBUS_FRAME mframe, ref byte[] inBuff)
        {
            if (inBuff.Length < 6)
            {
                mframe.err = MODBUS_FRAME_ERR.FRAME_ERROR;
                return;
            }
            mframe.slaveID = inBuff[0];
            mframe.function = (MODBUS_FUNCTION)inBuff[1];
            // For example, bytes 0x00 0x0A give 10.
            mframe.startAddress = inBuff[2] * 256 + inBuff[3];
            mframe.quantity = inBuff[4] * 256 + inBuff[5];
            mframe.rawdata = inBuff;
            mframe.err = MODBUS_FRAME_ERR.NO_ERROR;
        }

        private byte[] PutPDUMaster(MODBUS_FRAME mframe)
        {
            byte[] retBuf = null;
            // A function byte above 0x80 marks an exception reply: slave ID, function and
            // exception code only.
            if ((int)mframe.function > 0x80)
            {
                retBuf = new byte[3];
                retBuf[0] = (byte)mframe.slaveID;
                retBuf[1] = (byte)mframe.function;
                retBuf[2] = (byte)mframe.exceptionCode;
            }
            else
            {
                retBuf = new byte[3 + mframe.nBytes];
                int idx = 0;
                retBuf[idx++] = (byte)mframe.slaveID;
                retBuf[idx++] = (byte)mframe.function;
                retBuf[idx++] = (byte)mframe.nBytes;
                // Copies rawdata[0..nBytes) after the three header bytes, so rawdata must hold at
                // least nBytes bytes.
                for (int i = idx + mframe.nBytes, j = 0; idx < i; j++)
                {
                    retBuf[idx++] = mframe.rawdata[j];
                }
            }
            
            return retBuf;
        }

        /// <summary>
        /// Parses a reply. An exception code is read for functions above 0x80. Read functions 1 to
        /// 4 copy their data into ret_data. Any other function, such as a write echo, keeps no
        /// data.
        /// </summary>
        private void GetPDUSlave(ref MODBUS_FRAME mframe, ref byte[] inBuff)
        {
            if (inBuff.Length < 2)
            {
                mframe.err = MODBUS_FRAME_ERR.FRAME_ERROR;
                return;
            }
            mframe.slaveID = inBuff[0];
            mframe.function = (MODBUS_FUNCTION)inBuff[1];
            if ((int)mframe.function > 0x80)
            {
                if (inBuff.Length < 3)
                {
                    mframe.err = MODBUS_FRAME_ERR.FRAME_ERROR;
                    return;
                }
                mframe.exceptionCode = inBuff[2];
            }
            else if ((int)mframe.function > 0 && (int)mframe.function < 5)
            {
                // The byte count must fit inside the remaining buffer. The check bytes are still
                // in inBuff, so that copy stays in bounds.
                if (inBuff.Length < 3 || inBuff[2] > inBuff.Length - 3)
                {
                    mframe.err = MODBUS_FRAME_ERR.FRAME_ERROR;
                    return;
                }
                mframe.nBytes = inBuff[2];
                // If ret_data is null, Resize allocates a new array of nBytes bytes.
                Array.Resize<byte>(ref mframe.ret_data, mframe.nBytes);
                Array.ConstrainedCopy(inBuff, 3, mframe.ret_data, 0, mframe.nBytes);
            }
            else
            {
                mframe.nBytes = 0;
                mframe.ret_data = null;
            }
            mframe.rawdata = inBuff;
            mframe.err = MODBUS_FRAME_ERR.NO_ERROR;
        }

        /// <summary>
        /// Builds a request: slave ID, function, big-endian start address and quantity. Multi-write
        /// functions add a byte count and the data from snd_data, which must not be null for them.
        /// </summary>
        private byte[] PutPDUSlave(MODBUS_FRAME mframe)
        {
            byte[] retBuf = new byte[6];

            int idx = 0;
            retBuf[idx++] = (byte)mframe.slaveID;
            retBuf[idx++] = (byte)mframe.function;
            // For example, start address 0x1234 is written as 0x12 then 0x34.
            retBuf[idx++] = (byte)(mframe.startAddress >> 8);
            retBuf[idx++] = (byte)(mframe.startAddress & 0xff);
            retBuf[idx++] = (byte)(mframe.quantity >> 8);
            retBuf[idx++] = (byte)(mframe.quantity & 0xff);
            if (mframe.function == MODBUS_FUNCTION.FORCE_MULTI_COIL
                || mframe.function == MODBUS_FUNCTION.PRESET_MULTIPLE_REGISTER)
            {
                Array.Resize<byte> (ref retBuf, 7 + mframe.snd_data.Length);
                // The count is cast to byte, so it is truncated when there are more than 255 data
                // bytes.
                retBuf[idx++] = (byte)mframe.snd_data.Length;
                for (int i = 0; i < mframe.snd_data.Length; i++)
                {
                    retBuf[idx++] = mframe.snd_data[i];
                }
            }

            return retBuf;
        }

        /// <summary>
        /// Folds one byte into a running CRC-16 using the reflected polynomial 0xA001, low bit
        /// first. This is the Modbus RTU CRC.
        /// </summary>
        private void crcCheck(ref int crc16, byte x)
        {
            ushort temp;
            // These three steps amount to XORing x into the low byte while the high byte stays
            // unchanged.
            temp = (ushort)(crc16 ^ x);
            crc16 &= 0xff00;
            crc16 |= temp;
            temp = 0;
            for (; temp < 8; temp++)
            {
                if ((crc16 & 0x01) == 0x01)
                {
                    crc16 >>= 1;
                    crc16 ^= 0xA001;
                }
                else
                    crc16 >>= 1;
            }
        }

        /// <summary>
        /// CRC of the first number bytes, starting from 0xFFFF as Modbus requires. The ASCII digits
        /// "123456789" give 0x4B37.
        /// </summary>
        private int crcPack(byte[] ptr, int number)
        {
            int n;
            int crcIC = 0xffff;
            for (n = 0; n < number; n++)
            {
                crcCheck(ref crcIC, ptr[n]);
            }

            return crcIC;
        }

        /// <summary>
        /// The last two bytes must be the CRC of all the bytes before them, stored low byte first.
        /// Only on a match is the buffer parsed as a PDU.
        /// </summary>
        public void unpackModbusRTU(ref MODBUS_FRAME mframe, byte[] inBuff)
        {
            int len = 0;
            
            if (inBuff == null || inBuff.Length < 2)
                mframe.err = MODBUS_FRAME_ERR.UNKNOW_ERROR;
            else
            {
                len = inBuff.Length - 2;
                int crc = crcPack(inBuff, len);
                // For example, a CRC of 0x4B37 must appear as 0x37 then 0x4B.
                if (inBuff[len] != ((crc) & 0xff))
                    mframe.err = MODBUS_FRAME_ERR.CHK_ERROR;
                else if (inBuff[len + 1] != (crc >> 8))
                    mframe.err = MODBUS_FRAME_ERR.CHK_ERROR;
                else
                {
                    if(mframe.opMode == MODBUS_OP_MODE.MASTER)
                        GetPDUMaster(ref mframe, ref inBuff);
                    else
                        GetPDUSlave(ref mframe, ref inBuff);
                }
            }
            return;
        }

        /// <summary>
        /// Returns null for a null frame. Otherwise it returns the PDU followed by its CRC, low
        /// byte first, and keeps the CRC in mframe.crc16.
        /// </summary>
        public byte[] packModbusRTU(MODBUS_FRAME mframe)
        {
            byte[] retBuf = null;

            if (mframe == null)
                return null;

            if(mframe.opMode == MODBUS_OP_MODE.MASTER)
                retBuf = PutPDUMaster(mframe);
            else
                retBuf = PutPDUSlave(mframe);

            mframe.crc16 = crcPack(retBuf, retBuf.Length);
            
            Array.Resize<byte>(ref retBuf, retBuf.Length + 2);
            retBuf[retBuf.Length - 1] = (byte)(mframe.crc16 >> 8);
            retBuf[retBuf.Length - 2] = (byte)(mframe.crc16 & 0xff);

            return retBuf;
        }

        /// <summary>
        /// Turns a nibble into an uppercase hex digit: 10 becomes 0x41 ('A') and 3 becomes 0x33
        /// ('3').
        /// </summary>
        private byte _HEX_ASCII(int hex)
        {
            if (hex > 9) return (byte)(hex + 0x37);
            else return (byte)(hex + 0x30);
        }

        /// <summary>
        /// Inverse of _HEX_ASCII for '0' to '9' and 'A' to 'F'.
        /// </summary>
        private int _ASCII_HEX(byte ascii)
        {
            if (ascii > 64) return ascii - 0x37;
            else return ascii - 0x30;
        }

        /// <summary>
        /// Expects ':' then hex pairs then CR LF. The hex is decoded into bytes in place in the
        /// caller's array, so inBuff is overwritten. The byte sum, LRC included, must be 0 modulo
        /// 256 before parsing.
        /// </summary>
        public void unpackModbusASCII(ref MODBUS_FRAME mframe, byte[] inBuff)
        {
            int len = 0, sum = 0;
            
            mframe.err = MODBUS_FRAME_ERR.NO_ERROR;
            // Eleven characters is ':' plus four hex pairs plus CR LF.
            if (inBuff == null || inBuff.Length < 11 || inBuff.Length > 1024) 	/*  ":0200000000FD\r\n" */
                mframe.err = MODBUS_FRAME_ERR.FRAME_ERROR;
            else
            {
                len = inBuff.Length - 2;
                if (inBuff[0] != ':')
                    mframe.err = MODBUS_FRAME_ERR.FRAME_ERROR;
                else if (inBuff[len] != '\r')
                    mframe.err = MODBUS_FRAME_ERR.FRAME_ERROR;
                else if (inBuff[len + 1] != '\n')
                    mframe.err = MODBUS_FRAME_ERR.FRAME_ERROR;
                else
                {
                    // For a 17-character frame this gives 15 / 2 = 7 bytes, which are the 14 hex
                    // digits between ':' and CR.
                    len /= 2;
                    for (ushort n = 0, i = 1; n < len; n++)
                    {
                        // Reads at i = 2n+1 and 2n+2, always ahead of the write at n, so no
                        // undecoded character is overwritten first.
                        inBuff[n] = (byte)(_ASCII_HEX(inBuff[i++]) << 4);
                        inBuff[n] |= (byte)_ASCII_HEX(inBuff[i++]);
                        sum += inBuff[n];
                    }

                    // For example, 01 03 00 00 00 0A plus LRC F2 sums to 0x100, which leaves 0 in
                    // the low byte.
                    if ((sum & 0xff) != 0)
                        mframe.err = MODBUS_FRAME_ERR.CHK_ERROR;
                    else
                    {
                        // Resize gives the local a new array of the decoded bytes, LRC included.
                        // The caller's array keeps its length.
                        Array.Resize<byte>(ref inBuff, len);
                        if (mframe.opMode == MODBUS_OP_MODE.MASTER)
                            GetPDUMaster(ref mframe, ref inBuff);
                        else
                            GetPDUSlave(ref mframe, ref inBuff);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Builds the PDU and renders each byte as two uppercase hex digits after ':'. It then adds
        /// the LRC as two digits and CR LF.
        /// </summary>
        public byte[] packModbusASCII(MODBUS_FRAME mframe)
        {
            int idx, n;
            byte[] retBuf = null;

            if (mframe == null)
                return null;
            
            if (mframe.opMode == MODBUS_OP_MODE.MASTER)
                retBuf = PutPDUMaster(mframe);
            else
                retBuf = PutPDUSlave(mframe);

            // One for ':', two per byte, two for the LRC, and two for CR LF.
            byte[] pBuff = new byte[1 + retBuf.Length * 2 + 2 + 2];
            idx = 0;
            mframe.checkSum = 0;
            pBuff[idx++] = (byte)':';
            for (n = 0; n < retBuf.Length; n++)
            {
                pBuff[idx++] = _HEX_ASCII(retBuf[n] >> 4);
                pBuff[idx++] = _HEX_ASCII(retBuf[n] & 0x0f);
                mframe.checkSum += retBuf[n];
            }
            // The LRC is the two's complement of the byte sum. For a sum of 0x0E this gives 0xF2,
            // so the frame is ":01030000000AF2\r\n".
            mframe.checkSum = (~mframe.checkSum) + 1;
            mframe.checkSum &= 0xff;
            pBuff[idx++] = _HEX_ASCII(mframe.checkSum >> 4);
            pBuff[idx++] = _HEX_ASCII(mframe.checkSum & 0x0f);
            pBuff[idx++] = (int)'\r';
            pBuff[idx++] = (int)'\n';

            // All three buffers are cleared after packing, so snd_data must be set again before
            // this frame is packed for another multi-write.
            mframe.snd_data = null;
            mframe.ret_data = null;
            mframe.rawdata = null;

            return pBuff;
        }
    }
}
