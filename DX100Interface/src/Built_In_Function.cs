/*
 * Hex text helpers shared by DX100_IF and the module classes: the RTU traffic log and the mode and
 * hold-time fields of the text protocol.
 */
using System;
using System.Text;

namespace DX100Interface
{
    public class Built_In_Function
    {
        /// <summary>
        /// Each byte as digits uppercase hex digits, zero-padded: {0x01, 0xA0} with 2 gives "01A0",
        /// {5, 10} with 4 gives "0005000A".
        /// </summary>
        public string byteArr2hex(byte[] arr, int digits)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in arr)
                sb.Append(b.ToString("X" + digits));
            return sb.ToString();
        }

        public uint hex2uint(string hex)
        {
            return Convert.ToUInt32(hex, 16);
        }

        public int hex2int(string hex)
        {
            return Convert.ToInt32(hex, 16);
        }

        /// <summary>
        /// 0x105 with 4 digits gives "0105".
        /// </summary>
        public string int2hex(int value, int digits)
        {
            return value.ToString("X" + digits);
        }
    }
}
