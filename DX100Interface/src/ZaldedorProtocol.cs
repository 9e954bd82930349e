/*
 * The text protocol (protocol 2). A request is '@', the station as two hex digits, the command,
 * its data, an optional BCC of the data and CR. A reply is '@', the station, a status (55 accepted,
 * 80 refused), the payload and CR. The BCC is the two's complement of the byte sum of the data read
 * as hex pairs, written as two uppercase hex digits.
 */
using System;
using System.Text;

namespace DX100Interface
{
    public class ZaldedorProtocol
    {
        private const int ST_OK = 0x55;
        private const int ST_NG = 0x80;

        /// <summary>
        /// BCC of hex text: "0102" sums to 3 and gives "FD".
        /// </summary>
        private static string bccOf(string hex)
        {
            int sum = 0;
            for (int i = 0; i + 1 < hex.Length; i += 2)
                sum += Convert.ToByte(hex.Substring(i, 2), 16);
            return ((byte)(~sum + 1)).ToString("X2");
        }

        public static string zaldedorPack(string id, string cmd, string data, bool bcc)
        {
            return "@" + id + cmd + data + (bcc ? bccOf(data) : "") + "\r";
        }

        /// <summary>
        /// Returns the status of a well formed reply, or -1 when it is not one.
        /// </summary>
        private static int status(byte[] rx)
        {
            if (rx == null || rx.Length < 6 || rx[0] != '@' || rx[rx.Length - 1] != '\r')
                return -1;
            string head = Encoding.ASCII.GetString(rx, 1, 4);
            foreach (char c in head)
                if (!Uri.IsHexDigit(c)) return -1;
            return Convert.ToInt32(head.Substring(2), 16);
        }

        private static byte[] payload(byte[] rx)
        {
            byte[] data = new byte[rx.Length - 6];
            Array.Copy(rx, 5, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// The payload of an accepted reply; null for a refused or malformed one.
        /// </summary>
        public static byte[] zaldedorUnpack(byte[] rx)
        {
            if (status(rx) != ST_OK) return null;
            return payload(rx);
        }

        /// <summary>
        /// -1 for a malformed reply, 0x80 when refused, 0x55 when accepted without payload. With a
        /// payload it returns 0 when its last two characters are not the BCC of the rest, else 1 with
        /// the payload, BCC included, in data.
        /// </summary>
        public static int zaldedorGetData(byte[] rx, ref byte[] data)
        {
            int st = status(rx);
            if (st == ST_NG) return ST_NG;
            if (st != ST_OK) return -1;
            if (rx.Length == 6) return ST_OK;
            byte[] pay = payload(rx);
            string text = Encoding.ASCII.GetString(pay);
            if (text.Length < 2 || bccOf(text.Substring(0, text.Length - 2)) != text.Substring(text.Length - 2))
                return 0;
            data = pay;
            return 1;
        }
    }
}
