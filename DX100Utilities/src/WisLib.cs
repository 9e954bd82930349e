/*
 * Converts values between hex text, integers, IEEE floats, dotted network notation and packed
 * date/time layouts, and computes two's-complement checksums over bytes, words or hex text. Every
 * method is static and no state is shared, so no call order is needed. Multi-byte conversions take
 * a Data_Alignment to choose byte order and lean on ByteSwap to reorder hex text. The text-to-hex
 * encoders check separator counts with CountString before slicing, and the hex-to-text decoders
 * read each byte by passing "0x" plus two digits to StrToUInt. Most encoders have a matching
 * decoder that reads the same layout back.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Linq;


namespace DX100Utilities
{
    class WisLib
    {
        /// <summary>
        /// BigEndian writes the most significant byte first in the hex text and LittleEndian writes
        /// the least significant byte first; each endian-aware method below branches on this value.
        /// </summary>
        public enum Data_Alignment
        {
            BigEndian, LittleEndian
        };

        /// <summary>
        /// Maps one nibble (0..15) to the ASCII code of its uppercase hex digit, for example 11
        /// -&gt; 11 + 65 - 10 = 66 ('B') and 7 -&gt; 7 + 48 = 55 ('7'); callers shift or mask so
        /// that only a nibble arrives.
        /// </summary>
        internal static byte _HEX_ASCII(int hex)
        {
            return (hex > 9) ? (byte)(hex + 'A' - 10) : (byte)(hex + '0');
        }

        /// <summary>
        /// Inverse of _HEX_ASCII: any code above 64 is taken as a letter, so 'C' (67) -&gt; 67 - 65
        /// + 10 = 12 and '5' (53) -&gt; 5; only uppercase 'A'-'F' give 10..15, so hex text fed
        /// through this helper must be uppercase.
        /// </summary>
        internal static byte _ASCII_HEX(int ascii)
        {
            return (ascii > 64) ? (byte)(ascii - 'A' + 10) : (byte)(ascii - '0');
        }

        internal static byte[] ascii_hexs(string hex)
        {
            int i;
            // Whole bytes only: an odd trailing character is dropped, so "ABC" gives cnt = 1 and
            // returns the single byte 0xAB.
            int cnt = hex.Length / 2;
            int value;
            byte[] dw = new byte[cnt];

            // cnt now counts the characters actually consumed, two per output byte.
            cnt = cnt * 2;
            i = 0;
            int j = 0;
            while (i < cnt)
            {
                // The first character of each pair supplies the upper four bits and the second the
                // lower four, so "3F" -> (3 << 4) | 15 = 0x3F.
                value = _ASCII_HEX(hex[i++]) << 4;
                value |= _ASCII_HEX(hex[i++]);

                dw[j++] = (byte)value;
            }

            return dw;
        }

        internal static string hex_asciis(byte[] hex)
        {
            // Each byte yields two characters, high nibble first, so {0x3F, 0xA0} becomes "3FA0";
            // an empty array gives an empty string.
            byte[] dw = new byte[hex.Length * 2];
            int j = 0;

            for(int i=0, len=hex.Length;i<len;i++)
            {
                dw[j++] = _HEX_ASCII(hex[i] >> 4);
                dw[j++] = _HEX_ASCII(hex[i] & 0x0F);
            }

            // The buffer holds only the codes of '0'-'9' and 'A'-'F', which the default encoding
            // maps to the same characters.
            return System.Text.Encoding.Default.GetString(dw);
        }

        internal static byte checkSum(byte[] src, int cnt)
        {
            // The sum is kept in an int, so carries above eight bits build up and are dropped only
            // by the final cast.
            int check_value = 0;
            // cnt must not exceed src.Length or the index throws; cnt = 0 gives a checksum of 0.
            for (ushort i = 0; i < cnt; i++)
            {
                check_value += src[i];
            }

            // ~x + 1 is two's-complement negation. For bytes {0x01, 0x02, 0x03} the sum is 6, the
            // negation is -6, and the cast keeps 0xFA, so sum plus checksum is 0x100, which is 0
            // modulo 256.
            check_value = ~check_value + 1;

            return (byte)check_value;
        }

        internal static int checkSum(byte[] src, int cnt, int nbyte)
        {
            // Same sum and negation as the one-byte overload, but the caller picks how many low
            // bytes to keep.
            int check_value = 0;
            for (ushort i = 0; i < cnt; i++)
            {
                check_value += src[i];
            }

            check_value = ~check_value + 1;

            // nbyte 1 to 3 masks to that many bytes; any other value returns the full negated int,
            // which is negative for a non-zero sum. For a sum of 0x0123 with nbyte 2 the result is
            // -0x0123 & 0xFFFF = 0xFEDD.
            if (nbyte == 1)
                return (0xFF & check_value);
            else if (nbyte == 2)
                return (0xFFFF & check_value);
            else if (nbyte == 3)
                return (0xFFFFFF & check_value);
            else
                return check_value;
        }

        internal static byte checkSum(string strIn)
        {
            int check_value = 0;

            // The text is read as hex digit pairs, each pair one byte, so only even lengths are
            // summed; digits must be uppercase because pairs decode through _ASCII_HEX.
            if (strIn.Length % 2 == 0)
            {
                int i = 0;
                while (i < strIn.Length)
                {
                    int value = _ASCII_HEX(strIn[i++]) << 4;
                    value |= _ASCII_HEX(strIn[i++]);

                    // For "0102" the pairs add 0x01 + 0x02 = 3, and the negation below turns that
                    // into 0xFD.
                    check_value += value;
                };
                check_value = ~check_value + 1;
            }
            else
            {
                // Odd-length text skips the sum, and 0xFF is returned as the checksum.
                check_value = 0xFF;
            }
            return (byte)check_value;
        }

        internal static string checkSum(string strIn, int nbyte)
        {
            string strOut = "";
            int check_value = 0;

            // Pair parsing and negation follow the same rules as the one-byte string overload.
            if (strIn.Length % 2 == 0)
            {
                int i = 0;
                while (i < strIn.Length)
                {
                    int value = _ASCII_HEX(strIn[i++]) << 4;
                    value |= _ASCII_HEX(strIn[i++]);

                    check_value += value;
                };

                check_value = ~check_value + 1;
            }
            else
            {
                strOut = "FF";
            }

            // The negated sum is written as hex text. For "0102" the value is -3 (0xFFFFFFFD):
            // nbyte 1 gives "FD".
            if (nbyte == 1)
                strOut = ((0xFF & check_value)).ToString("X2");
            // Two bytes are written low byte first, so the same input gives "FDFF".
            if (nbyte == 2)
            {
                strOut = ((0xFF & check_value)).ToString("X2");
                strOut += ((0xFF & (check_value >> 8))).ToString("X2");
            }
            // Four bytes are written high byte first, giving "FFFFFFFD"; nbyte values other than
            // 1, 2 and 4 leave strOut as set above.
            if (nbyte == 4)
            {
                strOut = ((0xFF & (check_value >> 24))).ToString("X2");
                strOut += ((0xFF & (check_value >> 16))).ToString("X2");
                strOut += ((0xFF & (check_value >> 8))).ToString("X2");
                strOut += ((0xFF & check_value)).ToString("X2");
            }

            return strOut;
        }

        internal static uint checkSum(uint[] src, int cnt, int nbyte)
        {
            // Unsigned words wrap modulo 2^32 while summing, and the negation below wraps the same
            // way.
            uint check_value = 0;

            for (uint i = 0; i < cnt; i++)
            {
                check_value += src[i];
            }

            check_value = ~check_value + 1;

            // Masks the negated sum to nbyte bytes: words {0x10, 0x20} sum to 0x30, negation gives
            // 0xFFFFFFD0, and nbyte 1 returns 0xD0.
            if (nbyte == 1)
                return (0xFFU & check_value);
            else if (nbyte == 2)
                return (0xFFFFU & check_value);
            else if (nbyte == 3)
                return (0xFFFFFFU & check_value);
            else
                return check_value;
        }

        #region VersionToolBox
        internal static int[] GetVersion(string strVer)
        {
            // Slots 0-2 hold the dotted numbers and slot 3 holds a character code, 'D' when the
            // text contains a D and '-' otherwise.
            int[] version = new int[4] { 0, 0, 0, '-' };
            int dot_cnt;

            // The dot count decides how many parts are converted: "1.2" fills only slots 0 and 1
            // and leaves slot 2 at 0, and text with no dot returns {0, 0, 0, '-'} even if it
            // contains a D.
            dot_cnt = strVer.Count(x => x == '.');

            if (dot_cnt > 0)
            {
                int d_pos = strVer.IndexOf('D');
                if (d_pos != -1)
                    version[3] = 'D';

                // The D is removed before splitting so each part is pure digits: "1.2.3D" -> {"1",
                // "2", "3"} -> {1, 2, 3, 'D'}. A part that is not a valid Int16 makes Convert
                // throw.
                string[] parts = strVer.Replace("D", "").Split('.');

                for (int i = 0; i < dot_cnt + 1; i++)
                {
                    version[i] = Convert.ToInt16(parts[i]);
                }
            }
            return version;
        }

        /// <summary>
        /// Compares fw to the parsed compare text field by field, major first, and returns 0, 1 or
        /// -1 as CompareTo does; slot 3 (the D marker) is not compared. For fw {1, 2, 3} and
        /// "1.3.0" the majors match and minor 2 &lt; 3, so the result is -1. fw needs at least
        /// three elements.
        /// </summary>
        internal static int CheckVersion(int[] fw, string compare)
        {
            int[] cp = GetVersion(compare);

            if (fw[0] == cp[0])
            {
                if (fw[1] == cp[1])
                {
                    if (fw[2] == cp[2])
                    {
                        return 0; //fw_2 == compare
                    }
                    else if (fw[2] > cp[2])
                    {
                        return 1; //fw_2 > compare
                    }
                    else
                    {
                        return -1; //fw_2 < compare
                    }
                }
                else if (fw[1] > cp[1])
                {
                    return 1; //fw_1 > compare
                }
                else
                {
                    return -1; //fw_1 < compare
                }
            }
            else if (fw[0] > cp[0])
            {
                return 1; //fw_0 > compare
            }
            else
            {
                return -1; //fw_0 < compare
            }
        }
        #endregion

        #region 문자열유틸
        public static byte[] StrToByteArray(string str)
        {
            // UTF-8 round trip: ASCII characters take one byte each and others take two to four,
            // so "é" becomes two bytes; GetBytes from a plain UTF8Encoding writes no byte-order
            // mark.
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetBytes(str);
        }
        public static string ByteArrayToStr(byte[] dbyte)
        {
            // Invalid UTF-8 sequences decode to U+FFFD instead of throwing.
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetString(dbyte);

        }
        /// <summary>
        /// Counts commas that lie outside double-quoted runs, as in a CSV line; c counts quotes
        /// seen in the current quoted run.
        /// </summary>
        public static ushort SearchComma(string strTmp)
        {
            ushort c = 0;
            ushort d = 0;

            for (int i = 0; i < strTmp.Length; i++)
            {
                // An opening quote makes c 1, and commas are then ignored until the closing quote.
                if (strTmp.Substring(i, 1) == "\"")
                {
                    c++;
                }

                if (c == 0)
                {
                    if (strTmp.Substring(i, 1) == ",")
                    {
                        d++;
                    }
                }
                else if (c > 1)
                {
                    c = 0;
                }
            }
            return d;
        }

        /// <summary>
        /// Counts matches of keyword by testing the substring at every start position; callers in
        /// this class pass one-character keywords, for which Substring(i, 1) stays in range at
        /// every i.
        /// </summary>
        public static ushort CountString(string strTmp, string keyword)
        {
            ushort d = 0;
            int i;
            int len = keyword.Length;
            for (i = 0; i < strTmp.Length; i++)
            {
                if (strTmp.Substring(i, len) == keyword)
                {
                    d++;
                }
            }
            return d;
        }

        /// <summary>
        /// 10진 문자열 또는 "100H" 형식의 16진 문자열을 정수로 변환
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>
        public static int StrToUInt(string strIn)
        {
            char chr;
            int i, cv_int;
            int retVal = 0;
            // The base is chosen once from the suffix below and can be switched to 16 by an 'x'
            // inside the loop.
            int hexa = 10;  //진수

            // A trailing H makes the whole string base 16; the H itself then falls into the last
            // branch and stops the loop, so "1FH" -> 1 * 16 + 15 = 31.
            if (strIn.EndsWith("H"))
            {
                hexa = 16;	//16진 데이터 일 경우
            }
            else
            {
                hexa = 10;
            }

            for (i = 0; i < strIn.Length; i++)
            {
                chr = Convert.ToChar(strIn.Substring(i, 1));	 // 문자 1개 Read

                if ((chr >= '0') && (chr <= '9'))	// 문자1개가 '0' ~ '9'일 경우 
                {
                    cv_int = chr - '0';							 //문자->숫자
                    // Horner step: the value so far moves up one digit before the new digit is
                    // added, so decimal "42" goes 0 -> 4 -> 42.
                    retVal = (retVal * hexa) + cv_int;		 //진수로 계산
                }
                else if ((chr >= 'A') && (chr <= 'F') && (hexa == 16))		// 문자1개가 'A' ~ 'F'가 범위 내에 있고, 16진수 일 경우
                {
                    cv_int = chr - 'A' + 10;						 //문자->숫자
                    retVal = (retVal * hexa) + cv_int;			 //진수로 계산
                }
                else if ((chr >= 'a') && (chr <= 'f') && (hexa == 16))	// 문자1개가 'a' ~ 'f'가 범위 내에 있고, 16진수 일 경우
                {
                    cv_int = chr - 'a' + 10;						 //문자->숫자
                    retVal = (retVal * hexa) + cv_int;			 //진수로 계산
                }
                else
                {
                    // An 'x' switches to base 16 mid-string, so "0x1F" reads 0, switches at x,
                    // then gives 1 * 16 + 15 = 31; the leading 0 adds nothing. The date and
                    // address decoders call this method with "0x" plus two digits for that reason.
                    if (chr == 'x')
                    {
                        hexa = 16;
                    }
                    else
                    {
                        // Any other character, including spaces, signs and the trailing H, ends
                        // parsing and returns the value built so far; an empty string returns 0.
                        break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same digit rules as StrToUInt, plus a minus sign that may appear anywhere and is applied
        /// only at the end.
        /// </summary>
        public static int StrToInt(string strIn)
        {
            char chr;
            bool isMinus = false;
            int i, cv_int;
            int retVal = 0;
            int hexa = 10;  //진수

            if (strIn.EndsWith("H"))
            {				// 스트링 끝이 'H' 일 경우
                hexa = 16;	//16진 데이터 일 경우
            }
            else
            {
                hexa = 10;
            }

            for (i = 0; i < strIn.Length; i++)
            {
                chr = Convert.ToChar(strIn.Substring(i, 1));	 // 문자 1개 Read

                if ((chr >= '0') && (chr <= '9'))	// 문자1개가 '0' ~ '9'일 경우 
                {
                    cv_int = chr - '0';							 //문자->숫자
                    retVal = (retVal * hexa) + cv_int;		 //진수로 계산
                }
                else if ((chr >= 'A') && (chr <= 'F') && (hexa == 16))		// 문자1개가 'A' ~ 'F'가 범위 내에 있고, 16진수 일 경우
                {
                    cv_int = chr - 'A' + 10;						 //문자->숫자
                    retVal = (retVal * hexa) + cv_int;			 //진수로 계산
                }
                else if ((chr >= 'a') && (chr <= 'f') && (hexa == 16))	// 문자1개가 'a' ~ 'f'가 범위 내에 있고, 16진수 일 경우
                {
                    cv_int = chr - 'a' + 10;						 //문자->숫자
                    retVal = (retVal * hexa) + cv_int;			 //진수로 계산
                }
                else if (chr == 'x')	// 문자1개가 'x'일 경우
                {
                    hexa = 16;											//16진수 임
                }
                else if (chr == '-')	// 문자1개가 '-'일 경우
                {
                    isMinus = true;										//음수 입력
                }
                else
                {
                    break;		// 이하는 무시
                }
            }

            // The sign is applied after all digits, so "-0x10" reads 16 and returns -16.
            if (isMinus == true)
            {
                retVal *= -1;
            }
            return retVal;
        }

        /// <summary>
        /// hex로 입력된 문자열을 계산하여, 정수로 출력
        /// 2, 4, 8자리 문자열만 계산됨
        /// </summary>
        /// <param name="strIn">hex로 입력된 문자열 ex. "FF"</param>
        /// <param name="alignment">신호흐름 방향 0-be, 1-le</param>
        /// <returns></returns>
        public static int HexStrToInt(string strIn, Data_Alignment alignment)
        {
            int retval = 0;

            // Two digits are one byte read as signed: "7F" -> 127 and "FF" -> 255 - 256 = -1.
            if (strIn.Length == 2)
            {
                retval = Convert.ToUInt16(strIn, 16);
                if (retval > 127) retval -= 256;
            }
            else if (strIn.Length == 4)
            {
                // For little-endian text the bytes are reversed first, so "3412" becomes "1234"
                // and parses as 0x1234.
                if (alignment == Data_Alignment.LittleEndian)
                {
                    strIn = ByteSwap(strIn);
                }
                // Convert.ToInt16 in base 16 reads the digits as a 16-bit two's-complement
                // pattern, so "FFFE" gives -2.
                retval = Convert.ToInt16(strIn, 16);
            }
            else if (strIn.Length == 8)
            {
                if (alignment == Data_Alignment.LittleEndian)
                {
                    strIn = ByteSwap(strIn);
                }
                // Eight digits are read the same way as a 32-bit pattern; lengths other than 2, 4
                // and 8 return 0.
                retval = Convert.ToInt32(strIn, 16);
            }
            return retval;
        }

        /// <summary>
        /// hex로 입력된 문자열을 계산하여, 정수로 출력
        /// 2, 4, 8자리 문자열만 계산됨
        /// </summary>
        /// <param name="strIn">hex로 입력된 문자열 ex. "FF"</param>
        /// <param name="alignment">신호흐름 방향 0-be, 1-le</param>
        /// <returns></returns>
        public static uint HexStrToUInt(string strIn, Data_Alignment alignment)
        {
            // Unsigned twin of HexStrToInt: "FF" gives 255 and "FFFE" gives 65534; lengths other
            // than 2, 4 and 8 return 0.
            uint retval = 0;

            if (strIn.Length == 2)
            {
                retval = Convert.ToUInt16(strIn, 16);
            }
            else if (strIn.Length == 4)
            {
                if (alignment == Data_Alignment.LittleEndian)
                {
                    strIn = ByteSwap(strIn);
                }
                retval = Convert.ToUInt16(strIn, 16);
            }
            else if (strIn.Length == 8)
            {
                if (alignment == Data_Alignment.LittleEndian)
                {
                    // Little-endian eight-digit text is reversed byte by byte: "78563412" ->
                    // "12345678" -> 0x12345678.
                    strIn = ByteSwap(strIn);
                }
                retval = Convert.ToUInt32(strIn, 16);
            }
            return retval;
        }

        /// <summary>
        /// 1BYTE 이상을 HEX문자열로 전환
        /// 1,2,4BYTE 만 입력
        /// </summary>
        /// <param name="intx"></param>
        /// <param name="szOfInt">지정 Byte 개수</param>
        /// <param name="alignment">신호흐름 방향 0-be, 1-le</param>
        /// <returns></returns>
        public static string IntToHexStr(int intx, int szOfInt, Data_Alignment alignment = Data_Alignment.LittleEndian)
        {
            // Writes the low szOfInt bytes of intx as two hex digits each; sizes other than 1, 2
            // and 4 return an empty string.
            string hexstr = "";

            switch (szOfInt)
            {
                case 1:
                    hexstr = (intx & 0xFF).ToString("X2");
                    break;
                case 2:
                    if (alignment == Data_Alignment.LittleEndian)
                    {
                        // Little-endian writes the low byte first: 0x1234 with size 2 gives
                        // "3412", and big-endian gives "1234"; -2 gives "FEFF" because each byte
                        // is masked.
                        hexstr = (intx & 0xFF).ToString("X2");
                        hexstr += ((intx >> 8) & 0xFF).ToString("X2");
                    }
                    else
                    {
                        hexstr = ((intx >> 8) & 0xFF).ToString("X2");
                        hexstr += (intx & 0xFF).ToString("X2");
                    }
                    break;
                case 4:
                    if (alignment == Data_Alignment.LittleEndian)
                    {
                        // Four bytes are written from the least significant up, so 0x12345678
                        // becomes "78563412"; the BigEndian branch below writes "12345678".
                        hexstr = (intx & 0xFF).ToString("X2");
                        hexstr += ((intx >> 8) & 0xFF).ToString("X2");
                        hexstr += ((intx >> 16) & 0xFF).ToString("X2");
                        hexstr += ((intx >> 24) & 0xFF).ToString("X2");
                    }
                    else
                    {
                        hexstr = ((intx >> 24) & 0xFF).ToString("X2");
                        hexstr += ((intx >> 16) & 0xFF).ToString("X2");
                        hexstr += ((intx >> 8) & 0xFF).ToString("X2");
                        hexstr += (intx & 0xFF).ToString("X2");
                    }
                    break;
                default:
                    break;
            }
            return hexstr;
        }



        public static string IntStrToHexStr(string strInt, int szOfHex, Data_Alignment alignment = Data_Alignment.LittleEndian)
        {
            string hexstr = "";
            // The input is decimal text; int.Parse throws on anything that is not a whole number.
            // szOfHex counts hex digits, not bytes.
            int intx = int.Parse(strInt);

            switch (szOfHex)
            {
                case 2:
                    hexstr = intx.ToString("X2");
                    break;
                case 4:
                    if (alignment == Data_Alignment.LittleEndian)
                    {
                        // Four digits little-endian: decimal "4660" (0x1234) gives "3412".
                        hexstr = (intx & 0xFF).ToString("X2");
                        hexstr += ((intx >> 8) & 0xFF).ToString("X2");
                    }
                    else
                    {
                        // Big-endian uses the plain X4 format, which writes "1234" for the same
                        // value.
                        hexstr = intx.ToString("X4");
                    }
                    break;
                case 8:
                    if (alignment == Data_Alignment.LittleEndian)
                    {
                        // Eight digits little-endian are built byte by byte from the lowest,
                        // matching IntToHexStr with size 4.
                        hexstr = (intx & 0xFF).ToString("X2");
                        hexstr += ((intx >> 8) & 0xFF).ToString("X2");
                        hexstr += ((intx >> 16) & 0xFF).ToString("X2");
                        hexstr += ((intx >> 24) & 0xFF).ToString("X2");
                    }
                    else
                    {
                        hexstr = intx.ToString("X8");
                    }
                    break;
                default:
                    break;
            }
            return hexstr;
        }

        /// <summary>
        /// 앞부분을 0으로 채워 지정한 자릿수로 만드는 함수
        /// </summary>
        /// <param name="strIn"></param>
        /// <param name="numOfHex"></param>
        /// <returns></returns>
        public static string StrToHex(string strIn, int numOfHex)
        {
            // 'H'는 무시
            strIn = strIn.Replace("H", "");
            // 앞의 '0x'는 무시
            strIn = strIn.Replace("x", "");

            // 앞에 원하는 만큼 "0"을 붙여준다
            for (int i = 0; i < numOfHex; i++)
            {
                // Prepending numOfHex zeros makes the string at least numOfHex long, so the
                // Substring below never starts before index 0. "1FH" with 4 -> "1F" -> "00001F" ->
                // "001F". Longer input keeps its rightmost digits: "12345" with 4 gives "2345".
                // Every H and x is removed, so "0x1F" leaves "01F", whose leading 0 is harmless
                // after padding.
                strIn = "0" + strIn;
            }
            // 원하는 갯수만큼(numOfHex) 뒤에서부터 잘라
            strIn = strIn.Substring(strIn.Length - numOfHex);
            return strIn;
        }

        /// <summary>
        /// Hex 문자열의 바이트 순서를 뒤집는 함수
        /// </summary>
        /// <param name="strHex"></param>
        /// <returns></returns>
        public static string ByteSwap(string strHex)
        {
            // Reverses the order of two-character byte groups: "12345678" -> "78563412". Only
            // lengths 4, 8 and 16 are reordered; other lengths, including a single two-digit byte,
            // come back unchanged.
            string str;
            if (strHex.Length == 4)
            {
                str = strHex.Substring(2) + strHex.Substring(0, 2);
            }
            else if (strHex.Length == 8)
            {
                str = strHex.Substring(6, 2) + strHex.Substring(4, 2) + strHex.Substring(2, 2) + strHex.Substring(0, 2);
            }
            else if (strHex.Length == 16)
            {
                str = strHex.Substring(14, 2) + strHex.Substring(12, 2) + strHex.Substring(10, 2) + strHex.Substring(8, 2) +
                      strHex.Substring(6, 2) + strHex.Substring(4, 2) + strHex.Substring(2, 2) + strHex.Substring(0, 2);
            }

            else
            {
                str = strHex;
            }
            return str;
        }
        
        public static string RemoveQuote(string strIn)
        {
            int i, len;
            string strOut = "";
            len = strIn.Length;

            // Drops every double-quote character wherever it is, so "\"ab\"c" becomes "abc"; other
            // characters are copied in order.
            for (i = 0; i < len; i++)
            {
                if (strIn.Substring(i, 1) != "\"")
                {
                    strOut = strOut + strIn.Substring(i, 1);
                }
            }
            return strOut;
        }

        public static string HexStrToString(string strIn)
        {
            ushort value;
            int i, len;
            // str starts as null, and concatenation treats null as empty, so the result is null
            // rather than "" when the input is empty or starts with "00".
            string str = null;

            len = strIn.Length;
            // Reads two hex digits per character code; the text must have an even length, since an
            // odd last digit makes Substring(i, 2) throw.
            for (i = 0; i < len; i = i + 2)
            {
                value = Convert.ToUInt16(strIn.Substring(i, 2), 16);

                // A 00 pair ends the text, so "414200FF" -> "AB".
                if (value == 0)
                {
                    break;
                }
                // Each pair is a code from 0 to 255, taken as the Unicode code point of one
                // character.
                str = str + char.ConvertFromUtf32(value);
            }
            return str;
        }
        #endregion

        #region DataTypeConvert

        /// <summary>
        /// Convert to Float String to  Hex String
        /// </summary>
        /// <param name="strIn"></param>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public static string FloatToHexStr(string strIn, Data_Alignment alignment = Data_Alignment.LittleEndian)
        {
            byte[] bValue;
            string strOut;

            // Empty text gives the four zero bytes of 0.0f instead of reaching Convert, which
            // would throw.
            if (strIn == "")
            {
                return "00000000";
            }
            // Convert.ToSingle reads the text using the current culture's decimal separator.
            // BitConverter.GetBytes returns bytes in host order, so on a little-endian host
            // (BitConverter.IsLittleEndian) bValue[0] is the least significant byte.
            bValue = BitConverter.GetBytes(Convert.ToSingle(strIn));
            if (alignment == Data_Alignment.LittleEndian)
            {
                // For "1" (bits 0x3F800000) the little-endian branch writes "0000803F" and the
                // BigEndian branch "3F800000".
                strOut = bValue[0].ToString("X2");
                strOut += bValue[1].ToString("X2");
                strOut += bValue[2].ToString("X2");
                strOut += bValue[3].ToString("X2");
            }
            else
            {
                strOut = bValue[3].ToString("X2");
                strOut += bValue[2].ToString("X2");
                strOut += bValue[1].ToString("X2");
                strOut += bValue[0].ToString("X2");
            }
            return strOut;
        }

        /// <summary>
        /// Convert to Float String to Double Hex String 
        /// </summary>
        /// <param name="strIn"></param>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public static string DoubleToHexStr(string strIn, Data_Alignment alignment = Data_Alignment.LittleEndian)
        {
            byte[] bValue;
            string strOut;

            if (strIn == "")
            {
                // Empty text gives the eight zero bytes of 0.0.
                return "0000000000000000";
            }
            bValue = BitConverter.GetBytes(Convert.ToDouble(strIn));
            if (alignment == Data_Alignment.LittleEndian)
            {
                // For "1" (bits 0x3FF0000000000000) little-endian gives "000000000000F03F" and
                // big-endian "3FF0000000000000".
                strOut = bValue[0].ToString("X2");
                strOut += bValue[1].ToString("X2");
                strOut += bValue[2].ToString("X2");
                strOut += bValue[3].ToString("X2");
                strOut += bValue[4].ToString("X2");
                strOut += bValue[5].ToString("X2");
                strOut += bValue[6].ToString("X2");
                strOut += bValue[7].ToString("X2");
            }
            else
            {
                strOut = bValue[7].ToString("X2");
                strOut += bValue[6].ToString("X2");
                strOut += bValue[5].ToString("X2");
                strOut += bValue[4].ToString("X2");
                strOut += bValue[3].ToString("X2");
                strOut += bValue[2].ToString("X2");
                strOut += bValue[1].ToString("X2");
                strOut += bValue[0].ToString("X2");
            }
            return strOut;
        }

        /// <summary>
        /// Convert to Hex String to Float String
        /// </summary>
        /// <param name="strIn"></param>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public static float HexStrToFloat(string strIn, Data_Alignment alignment = Data_Alignment.LittleEndian)
        {
            byte[] bValue = new byte[4];

            // The text "NaN" and any length other than 8 both return 0.0f instead of throwing;
            // non-hex digits still make Convert.ToByte throw.
            if (strIn == "NaN")
            {
                return 0.0f;
            }
            if (strIn.Length != 8)
                return 0.0f;
            if (alignment == Data_Alignment.LittleEndian)
            {
                // Text order is mapped back into host byte order: little-endian "0000803F" and
                // big-endian "3F800000" both fill bValue with {00, 00, 80, 3F}, which reads as
                // 1.0f.
                bValue[0] = Convert.ToByte(strIn.Substring(0, 2), 16);
                bValue[1] = Convert.ToByte(strIn.Substring(2, 2), 16);
                bValue[2] = Convert.ToByte(strIn.Substring(4, 2), 16);
                bValue[3] = Convert.ToByte(strIn.Substring(6, 2), 16);
            }
            else
            {
                bValue[3] = Convert.ToByte(strIn.Substring(0, 2), 16);
                bValue[2] = Convert.ToByte(strIn.Substring(2, 2), 16);
                bValue[1] = Convert.ToByte(strIn.Substring(4, 2), 16);
                bValue[0] = Convert.ToByte(strIn.Substring(6, 2), 16);
            }
            return BitConverter.ToSingle(bValue, 0);
        }

        /// <summary>
        /// Convert to Double Hex String to Float String
        /// </summary>
        /// <param name="strIn"></param>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public static double HexStrToDouble(string strIn, Data_Alignment alignment = Data_Alignment.LittleEndian)
        {
            byte[] bValue = new byte[8];
            // Same guards as HexStrToFloat, with 16 digits expected; the text "NaN" and other
            // lengths give 0.0.
            if (strIn == "NaN")
            {
                return 0.0;
            }
            if (strIn.Length != 16)
                return 0.0;
            if (alignment == Data_Alignment.LittleEndian)
            {
                // Little-endian "000000000000F03F" and big-endian "3FF0000000000000" both decode
                // to 1.0.
                bValue[0] = Convert.ToByte(strIn.Substring(0, 2), 16);
                bValue[1] = Convert.ToByte(strIn.Substring(2, 2), 16);
                bValue[2] = Convert.ToByte(strIn.Substring(4, 2), 16);
                bValue[3] = Convert.ToByte(strIn.Substring(6, 2), 16);
                bValue[4] = Convert.ToByte(strIn.Substring(8, 2), 16);
                bValue[5] = Convert.ToByte(strIn.Substring(10, 2), 16);
                bValue[6] = Convert.ToByte(strIn.Substring(12, 2), 16);
                bValue[7] = Convert.ToByte(strIn.Substring(14, 2), 16);
            }
            else
            {
                bValue[7] = Convert.ToByte(strIn.Substring(0, 2), 16);
                bValue[6] = Convert.ToByte(strIn.Substring(2, 2), 16);
                bValue[5] = Convert.ToByte(strIn.Substring(4, 2), 16);
                bValue[4] = Convert.ToByte(strIn.Substring(6, 2), 16);
                bValue[3] = Convert.ToByte(strIn.Substring(8, 2), 16);
                bValue[2] = Convert.ToByte(strIn.Substring(10, 2), 16);
                bValue[1] = Convert.ToByte(strIn.Substring(12, 2), 16);
                bValue[0] = Convert.ToByte(strIn.Substring(14, 2), 16);
            }
            return BitConverter.ToDouble(bValue, 0);
        }

        /// <summary>
        /// Convert to Hex String to Float String
        /// </summary>
        /// <param name="strIn"></param>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public static string HexStrToFloatStr(string strIn, Data_Alignment alignment, string formatStr)
        {
            byte[] bValue = new byte[4];

            // Text variant of HexStrToFloat: "NaN" returns "FFFFFFFF" and a length other than 8
            // returns an empty string.
            if (strIn == "NaN")
            {
                return "FFFFFFFF";
            }
            if (strIn.Length != 8)
                return "";
            if (alignment == Data_Alignment.LittleEndian)
            {
                bValue[0] = Convert.ToByte(strIn.Substring(0, 2), 16);
                bValue[1] = Convert.ToByte(strIn.Substring(2, 2), 16);
                bValue[2] = Convert.ToByte(strIn.Substring(4, 2), 16);
                bValue[3] = Convert.ToByte(strIn.Substring(6, 2), 16);
            }
            else
            {
                bValue[3] = Convert.ToByte(strIn.Substring(0, 2), 16);
                bValue[2] = Convert.ToByte(strIn.Substring(2, 2), 16);
                bValue[1] = Convert.ToByte(strIn.Substring(4, 2), 16);
                bValue[0] = Convert.ToByte(strIn.Substring(6, 2), 16);
            }

            // An empty formatStr uses the default float text; otherwise it is a .NET numeric
            // format, so big-endian "3FC00000" (1.5) with "F2" gives "1.50" in a culture that uses
            // a point as decimal separator.
            if (formatStr == "")
            {
                return BitConverter.ToSingle(bValue, 0).ToString();
            }
            else
            {
                return BitConverter.ToSingle(bValue, 0).ToString(formatStr);
            }
        }

        /// <summary>
        /// Convert to Double Hex String to Float String
        /// </summary>
        /// <param name="strIn"></param>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public static string HexStrToDoubleStr(string strIn, Data_Alignment alignment, string formatStr)
        {
            byte[] bValue = new byte[8];
            // "NaN" returns the same eight-character "FFFFFFFF" as the float version, and a length
            // other than 16 returns an empty string.
            if (strIn == "NaN")
            {
                return "FFFFFFFF";
            }
            if (strIn.Length != 16)
                return "";
            if (alignment == Data_Alignment.LittleEndian)
            {
                bValue[0] = Convert.ToByte(strIn.Substring(0, 2), 16);
                bValue[1] = Convert.ToByte(strIn.Substring(2, 2), 16);
                bValue[2] = Convert.ToByte(strIn.Substring(4, 2), 16);
                bValue[3] = Convert.ToByte(strIn.Substring(6, 2), 16);
                bValue[4] = Convert.ToByte(strIn.Substring(8, 2), 16);
                bValue[5] = Convert.ToByte(strIn.Substring(10, 2), 16);
                bValue[6] = Convert.ToByte(strIn.Substring(12, 2), 16);
                bValue[7] = Convert.ToByte(strIn.Substring(14, 2), 16);
            }
            else
            {
                bValue[7] = Convert.ToByte(strIn.Substring(0, 2), 16);
                bValue[6] = Convert.ToByte(strIn.Substring(2, 2), 16);
                bValue[5] = Convert.ToByte(strIn.Substring(4, 2), 16);
                bValue[4] = Convert.ToByte(strIn.Substring(6, 2), 16);
                bValue[3] = Convert.ToByte(strIn.Substring(8, 2), 16);
                bValue[2] = Convert.ToByte(strIn.Substring(10, 2), 16);
                bValue[1] = Convert.ToByte(strIn.Substring(12, 2), 16);
                bValue[0] = Convert.ToByte(strIn.Substring(14, 2), 16);
            }

            // Formatting follows HexStrToFloatStr: an empty formatStr uses default text, anything
            // else is passed to ToString.
            if (formatStr == "")
            {
                return BitConverter.ToDouble(bValue, 0).ToString();
            }
            else
            {
                return BitConverter.ToDouble(bValue, 0).ToString(formatStr);
            }
        }

        /// <summary>
        /// Convert to Hex String to IP Addrress
        /// </summary>
        /// <param name="strIN"></param>
        /// <returns></returns>		
        public static string HexStrToIPInt(string strIN)
        {
            string strOut;
            string subStr;

            // Reads the first eight hex digits as four bytes and writes them in decimal, in text
            // order, joined by dots; a pair such as "C8" becomes 200. Input shorter than eight
            // characters makes Substring throw.
            subStr = strIN.Substring(0, 2);
            // The "0x" prefix makes StrToUInt parse the pair in base 16, lowercase digits
            // included.
            strOut = (StrToUInt("0x" + subStr)).ToString() + ".";

            subStr = strIN.Substring(2, 2);
            strOut += (StrToUInt("0x" + subStr)).ToString() + ".";

            subStr = strIN.Substring(4, 2);
            strOut += (StrToUInt("0x" + subStr)).ToString() + ".";

            subStr = strIN.Substring(6, 2);
            strOut += (StrToUInt("0x" + subStr)).ToString();

            return strOut;
        }

        /// <summary>
        /// Convert to Hex String to MAC Addrress
        /// </summary>
        /// <param name="strIN"></param>
        /// <returns></returns>		
        public static string HexStrToMACInt(string strIN)
        {
            string strOut;
            string subStr;

            // Copies the first twelve characters as six pairs joined by '-', without checking or
            // changing the digits; MACToHex strips the dashes again.
            subStr = strIN.Substring(0, 2);
            strOut = subStr + "-";

            subStr = strIN.Substring(2, 2);
            strOut += subStr + "-";

            subStr = strIN.Substring(4, 2);
            strOut += subStr + "-";

            subStr = strIN.Substring(6, 2);
            strOut += subStr + "-";

            subStr = strIN.Substring(8, 2);
            strOut += subStr + "-";

            subStr = strIN.Substring(10, 2);
            strOut += subStr;

            return strOut;
        }

        public static string HexStrToDayStr(string strIN)
        {
            string strOut = "";

            // The text is parsed as hex, and values 0 to 6 map to Sun to Sat; any other value
            // gives an empty string. DayStrToHex is the inverse.
            switch (Convert.ToInt32(strIN, 16))
            {
                case 0:
                    strOut = "Sun";
                    break;
                case 1:
                    strOut = "Mon";
                    break;
                case 2:
                    strOut = "Tue";
                    break;
                case 3:
                    strOut = "Wed";
                    break;
                case 4:
                    strOut = "Thu";
                    break;
                case 5:
                    strOut = "Fri";
                    break;
                case 6:
                    strOut = "Sat";
                    break;
            }

            return strOut;
        }
        /// <summary>
        /// Convert to 8Bytes Hex String to Date Addrress
        /// XGT 시간형식
        /// </summary>
        /// <param name="strIN"></param>
        /// <returns></returns>		
        public static string HexStrToTIME8(string strIN)
        {
            string strOut;
            string subStr;

            // Sixteen digits, eight bytes: bytes 0-2 are seconds, minutes and hours, byte 3 is the
            // weekday, bytes 4 and 5 are two date fields, and bytes 6-7 are the year, low byte
            // first. The weekday is read first because it leads the output.
            subStr = strIN.Substring(6, 2);
            strOut = HexStrToDayStr(subStr) + " ";

            subStr = strIN.Substring(4, 2);
            // Time prints from hours down, so bytes "1E2D0C" become "12:45:30".
            strOut += StrToUInt("0x" + subStr).ToString("D2") + ":";

            subStr = strIN.Substring(2, 2);
            strOut += StrToUInt("0x" + subStr).ToString("D2") + ":";

            subStr = strIN.Substring(0, 2);
            strOut += StrToUInt("0x" + subStr).ToString("D2") + " ";

            subStr = strIN.Substring(8, 2);
            strOut += StrToUInt("0x" + subStr).ToString("D2") + "/";

            subStr = strIN.Substring(10, 2);
            strOut += StrToUInt("0x" + subStr).ToString("D2") + "/";

            // The year's two bytes are swapped before parsing: "3412" -> "1234" -> 4660, printed
            // with four digits.
            subStr = strIN.Substring(12, 4);
            subStr = ByteSwap(subStr);
            strOut += StrToUInt("0x" + subStr).ToString("D4");

            return strOut;
        }

        /// <summary>
        /// Convert to 6Bytes Hex String to Date Addrress
        /// XGT 시간형식
        /// </summary>
        /// <param name="strIN"></param>
        /// <returns></returns>		
        public static string HexStrToTIME6(string strIN)
        {
            string strOut;
            string subStr;

            // Twelve digits, six bytes: bytes 0-2 are seconds, minutes and hours, printed in
            // reverse as H:M:S, and bytes 3-5 are printed in text order, separated by '/'. There
            // is no weekday and no year swap; TIME6ToHex writes this layout.
            subStr = strIN.Substring(4, 2);
            strOut = StrToUInt("0x" + subStr).ToString("D2") + ":";

            subStr = strIN.Substring(2, 2);
            strOut += StrToUInt("0x" + subStr).ToString("D2") + ":";

            subStr = strIN.Substring(0, 2);
            strOut += StrToUInt("0x" + subStr).ToString("D2") + " ";

            subStr = strIN.Substring(6, 2);
            strOut += StrToUInt("0x" + subStr).ToString("D2") + "/";

            subStr = strIN.Substring(8, 2);
            strOut += StrToUInt("0x" + subStr).ToString("D2") + "/";

            subStr = strIN.Substring(10, 2);
            strOut += StrToUInt("0x" + subStr).ToString("D2");

            return strOut;
        }

        /// <summary>
        /// Convert to 4Bytes Hex String to Date Addrress
        /// GLOFA 시간형식
        /// </summary>
        /// <param name="strIN"></param>
        /// <returns></returns>		
        public static string HexStrToTIME4(string strIN)
        {
            // All six fields are packed into one 32-bit word: seconds in bits 0-5, minutes in
            // 6-11, hours in 12-16, then date fields in 17-21, 22-25 and 26-31.
            uint dat = Convert.ToUInt32(strIN, 16);
            string retStr;


            // An all-ones word is treated as no value and gives an empty string.
            if (dat == 0xFFFFFFFF)
                return "";

            // Each field is shifted down and masked to its width. Hour 10, minute 20 and second 30
            // come from 0xA51E, since (10 << 12) | (20 << 6) | 30 = 40960 + 1280 + 30 = 42270,
            // giving "10:20:30" and then "00/00/00" for the zero date fields.
            retStr = ((dat >> 12) & 31).ToString("D2") + ":";
            retStr += ((dat >> 6) & 63).ToString("D2") + ":";
            retStr += (dat & 63).ToString("D2") + " ";
            retStr += ((dat >> 17) & 31).ToString("D2") + "/";
            retStr += ((dat >> 22) & 15).ToString("D2") + "/";
            retStr += ((dat >> 26) & 63).ToString("D2");

            return retStr;
        }

        public static string HexStrToTIME(string strIN)
        {
            string strOut;
            string subStr;

            // Three bytes become decimal fields joined by ':' without zero padding, so "010203"
            // gives "1:2:3"; TIMEToHex is the inverse.
            subStr = strIN.Substring(0, 2);
            strOut = (StrToUInt("0x" + subStr)).ToString() + ":";

            subStr = strIN.Substring(2, 2);
            strOut += (StrToUInt("0x" + subStr)).ToString() + ":";

            subStr = strIN.Substring(4, 2);
            strOut += (StrToUInt("0x" + subStr)).ToString();

            return strOut;
        }

        public static string HexStrToDATE(string strIN)
        {
            string strOut;
            string subStr;

            // Same as HexStrToTIME but joined with '/'; the fields are printed in text order
            // without padding. DATEToHex is the inverse.
            subStr = strIN.Substring(0, 2);
            strOut = (StrToUInt("0x" + subStr)).ToString() + "/";

            subStr = strIN.Substring(2, 2);
            strOut += (StrToUInt("0x" + subStr)).ToString() + "/";

            subStr = strIN.Substring(4, 2);
            strOut += (StrToUInt("0x" + subStr)).ToString();

            return strOut;
        }
        #endregion


        #region BaseConvert

        /// <summary>
        /// Convert to ASC Code String to Hex String
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>		
        public static string StrToHex(string strIn)
        {
            int i;
            // strOut starts as null, so empty input returns null, while null input returns "00"
            // from the check below.
            string strOut = null;

            if (strIn == null)
            {
                return "00";
            }

            for (i = 0; i < strIn.Length; i++)
            {
                // Each character's code point is written as at least two uppercase hex digits:
                // "AB" -> "4142", while a character above 0xFF, such as U+AC00, adds four digits,
                // "AC00"; HexStrToString reads back only two-digit codes.
                strOut += char.ConvertToUtf32(strIn, i).ToString("X2");
            }
            return strOut;
        }

        /// <summary>
        /// Convert to MAC Addrress to Hex Strings
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>		
        public static string MACToHex(string strIn)
        {
            int sPos, dPos;
            string str;

            // Exactly five dashes are required; otherwise twelve zeros are returned. The six
            // fields are joined unchanged, with no padding, so each must already be two hex digits
            // for a twelve-digit result.
            if (CountString(strIn, "-") != 5)
                return "000000000000";

            sPos = 0;
            dPos = strIn.IndexOf("-", sPos);
            // With sPos at 0, the length argument dPos is exactly the first field's length; later
            // fields use dPos - sPos.
            str = (strIn.Substring(sPos, dPos));

            sPos = dPos + 1;
            dPos = strIn.IndexOf("-", sPos);
            str += strIn.Substring(sPos, (dPos - sPos));

            sPos = dPos + 1;
            dPos = strIn.IndexOf("-", sPos);
            str += strIn.Substring(sPos, (dPos - sPos));

            sPos = dPos + 1;
            dPos = strIn.IndexOf("-", sPos);
            str += strIn.Substring(sPos, (dPos - sPos));

            sPos = dPos + 1;
            dPos = strIn.IndexOf("-", sPos);
            str += strIn.Substring(sPos, (dPos - sPos));

            sPos = dPos + 1;
            str += strIn.Substring(sPos);

            return str;
        }

        /// <summary>
        /// Convert to IPv4 Addrress to Hex Strings
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>		
        public static string IPV4ToHex(string strIn)
        {
            int sPos, dPos;
            string str;

            // Needs exactly three dots, otherwise returns eight zeros. Each decimal octet becomes
            // at least two hex digits, so "200" gives "C8"; Convert.ToInt32 throws on non-numeric
            // octets.
            if (CountString(strIn, ".") != 3)
                return "00000000";

            sPos = 0;
            dPos = strIn.IndexOf(".", sPos);
            str = (Convert.ToInt32(strIn.Substring(sPos, dPos)).ToString("X2"));

            sPos = dPos + 1;
            dPos = strIn.IndexOf(".", sPos);
            str += Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2");

            sPos = dPos + 1;
            dPos = strIn.IndexOf(".", sPos);
            str += Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2");

            sPos = dPos + 1;
            str += Convert.ToInt32(strIn.Substring(sPos)).ToString("X2");

            return str;
        }

        public static string DayStrToHex(string strIN)
        {
            string strOut = "00";

            // Matching ignores case through ToUpper; an unknown name returns "00", the same code
            // as Sunday.
            strIN = strIN.ToUpper();
            switch (strIN)
            {
                case "SUN":
                    strOut = "00";
                    break;
                case "MON":
                    strOut = "01";
                    break;
                case "TUE":
                    strOut = "02";
                    break;
                case "WED":
                    strOut = "03";
                    break;
                case "THU":
                    strOut = "04";
                    break;
                case "FRI":
                    strOut = "05";
                    break;
                case "SAT":
                    strOut = "06";
                    break;
            }

            return strOut;
        }

        /// <summary>
        /// Convert to TIME4 Addrress to Hex Strings
        /// GLOFA 시간형식
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>		
        public static string TIME4ToHex(string strIn)
        {
            int sPos, dPos;
            UInt32 str = 0;

            // Expects "H:M:S a/b/c" with exactly two colons, two slashes and a space between time
            // and date; otherwise it returns eight zeros.
            if (CountString(strIn, ":") != 2)
                return "00000000";

            if (CountString(strIn, "/") != 2)
                return "00000000";

            sPos = 0;
            dPos = strIn.IndexOf(":", sPos);
            // Each field is masked to its bit width before shifting, so an hour of 40 is stored as
            // 40 & 31 = 8, and no field can spill into its neighbour.
            str = ((Convert.ToUInt32(strIn.Substring(sPos, (dPos - sPos))) & 31) << 12);

            sPos = dPos + 1;
            dPos = strIn.IndexOf(":", sPos);
            str |= ((Convert.ToUInt32(strIn.Substring(sPos, (dPos - sPos))) & 63) << 6);

            sPos = dPos + 1;
            // The space after the seconds ends the time part; the date fields start right after
            // it.
            dPos = strIn.IndexOf(" ", sPos);
            str |= (Convert.ToUInt32(strIn.Substring(sPos, (dPos - sPos))) & 63);

            sPos = dPos + 1;
            dPos = strIn.IndexOf("/", sPos);
            str |= ((Convert.ToUInt32(strIn.Substring(sPos, (dPos - sPos))) & 31) << 17);

            sPos = dPos + 1;
            dPos = strIn.IndexOf("/", sPos);
            str |= ((Convert.ToUInt32(strIn.Substring(sPos, (dPos - sPos))) & 15) << 22);

            sPos = dPos + 1;
            str |= ((Convert.ToUInt32(strIn.Substring(sPos)) & 63) << 26);

            // The packed word is written as eight uppercase digits, the layout HexStrToTIME4
            // reads; "10:20:30 0/0/0" gives "0000A51E".
            return (str.ToString("X8"));
        }

        /// <summary>
        /// Convert to TIME6 Addrress to Hex Strings
        /// XGT 시간형식
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>		
        public static string TIME6ToHex(string strIn)
        {
            int sPos, dPos;
            string str;

            if (CountString(strIn, ":") != 2)
                return "000000000000";

            if (CountString(strIn, "/") != 2)
                return "000000000000";

            sPos = 0;
            dPos = strIn.IndexOf(":", sPos);
            // Time fields are prepended in turn so the seconds end up first: "10:20:30" builds
            // "0A", then "140A", then "1E140A", the byte order HexStrToTIME6 expects.
            str = (Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos)))).ToString("X2");

            sPos = dPos + 1;
            dPos = strIn.IndexOf(":", sPos);
            str = Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2") + str;

            sPos = dPos + 1;
            dPos = strIn.IndexOf(" ", sPos);
            str = Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2") + str;

            sPos = dPos + 1;
            dPos = strIn.IndexOf("/", sPos);
            // Date fields are appended in written order after the three time bytes, giving twelve
            // digits in all.
            str += Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2");

            sPos = dPos + 1;
            dPos = strIn.IndexOf("/", sPos);
            str += Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2");

            sPos = dPos + 1;
            str += Convert.ToInt32(strIn.Substring(sPos)).ToString("X2");

            return str;
        }

        /// <summary>
        /// Convert to TIME8 Addrress to Hex Strings
        /// XGT 시간형식
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>		
        public static string TIME8ToHex(string strIn)
        {
            int sPos, dPos;
            string str;

            if (CountString(strIn, ":") != 2)
                return "0000000000000000";

            if (CountString(strIn, "/") != 2)
                return "0000000000000000";

            // The text must start with a three-letter weekday followed by a space at index 3.
            if (strIn.Substring(3, 1) != " ")
                return "0000000000000000";

            sPos = 0;
            // DayStrToHex maps unknown names to "00", so a bad weekday does not stop encoding.
            string day = DayStrToHex(strIn.Substring(0, 3));

            sPos = 4;
            dPos = strIn.IndexOf(":", sPos);
            // Time parsing starts after the weekday at index 4, and the fields are prepended as in
            // TIME6ToHex, so seconds come first.
            str = (Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos)))).ToString("X2");

            sPos = dPos + 1;
            dPos = strIn.IndexOf(":", sPos);
            str = Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2") + str;

            sPos = dPos + 1;
            dPos = strIn.IndexOf(" ", sPos);
            str = Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2") + str;

            // The weekday byte follows the three time bytes, matching byte 3 in HexStrToTIME8.
            str += day;

            sPos = dPos + 1;
            dPos = strIn.IndexOf("/", sPos);
            str += Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2");

            sPos = dPos + 1;
            dPos = strIn.IndexOf("/", sPos);
            str += Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2");

            sPos = dPos + 1;
            // The year is written as four digits and then byte-swapped, so 4660 -> "1234" ->
            // "3412", the low-byte-first order HexStrToTIME8 undoes.
            string Year = Convert.ToInt32(strIn.Substring(sPos)).ToString("X4");

            return str + ByteSwap(Year);
        }

        /// <summary>
        /// Convert to Time Addrress to Hex Strings
        /// HH:MM:SS
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>		
        public static string TIMEToHex(string strIn)
        {
            int sPos, dPos;
            string str;

            if (CountString(strIn, ":") != 2)
                return "00000000";

            sPos = 0;
            dPos = strIn.IndexOf(":", sPos);
            // Each field of "H:M:S" becomes one byte in written order, so "10:11:12" gives
            // "0A0B0C"; a colon count other than two returns "00000000".
            str = Convert.ToInt32(strIn.Substring(sPos, dPos)).ToString("X2");

            sPos = dPos + 1;
            dPos = strIn.IndexOf(":", sPos);
            str += Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2");
            
            sPos = dPos + 1;
            str += Convert.ToInt32(strIn.Substring(sPos)).ToString("X2");

            return str;
        }

        /// <summary>
        /// Convert to Date Addrress to Hex Strings
        /// YY/MM/DD
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>		
        public static string DATEToHex(string strIn)
        {
            int sPos, dPos;
            string str;

            if (CountString(strIn, "/") != 2)
                return "00000000";

            sPos = 0;
            dPos = strIn.IndexOf("/", sPos);
            // Same scheme as TIMEToHex with '/' as separator: "10/11/12" gives "0A0B0C".
            str = Convert.ToInt32(strIn.Substring(sPos, dPos)).ToString("X2");

            sPos = dPos + 1;
            dPos = strIn.IndexOf("/", sPos);
            str += Convert.ToInt32(strIn.Substring(sPos, (dPos - sPos))).ToString("X2");

            sPos = dPos + 1;
            str += Convert.ToInt32(strIn.Substring(sPos)).ToString("X2");

            return str;
        }
        #endregion

        #region etc
        /// <summary>
        /// HEX문자열을 정해진 자리수로 맞추어 문자열을 출력하는 함수
        /// </summary>
        /// <param name="strIn"></param>
        /// <param name="type"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string HexFixSize(string strIn, string type, int len)
        {
            string strOut = "";
            int i;

            bool isFront;
            // "FRONT" pads with zeros on the left; "CHAR" and any other type pad on the right.
            switch (type)
            {
                case "FRONT":
                    isFront = true;
                    break;
                case "CHAR":
                    isFront = false;
                    break;
                default:
                    isFront = false;
                    break;
            }

            // Short input is padded: "1F" to 4 gives "001F" with FRONT and "1F00" otherwise.
            if (strIn.Length < len)
            {
                strOut = strIn;

                if (isFront)
                {
                    for (i = strIn.Length; i < len; i++)
                        strOut = "0" + strOut;
                }
                else
                {
                    for (i = strIn.Length; i < len; i++)
                        strOut = strOut + "0";
                }
            }
            else if (strIn.Length > len)
            {
                // Long input keeps its leftmost len characters, so "12345" to 4 gives "1234",
                // unlike StrToHex, which keeps the rightmost.
                strOut = strIn.Substring(0, len);
            }
            else
            {
                strOut = strIn;
            }

            return strOut;
        }

        /// <summary>
        /// 중간값을 만들기 위한 최대값 계산
        /// </summary>
        /// <param name="mxval">실제 그래프의 최대값</param>
        /// <returns></returns>
        public static double RoundMaxValue(double mxval)
        {
            int i;
            int base1 = 100;
            int base2 = 10;

            // Chooses the rounding step from the size of the value: below 100 it rounds to tens,
            // below 1000 to hundreds, and so on up to ten-thousands below 100000; larger values
            // come back unchanged once the four passes run out.
            for (i = 0; i < 4; i++)
            {
                if (mxval < base1)
                {
                    mxval = mxval / base2;
                    // Ceiling rounds up to the step: 347 -> 3.47 -> 4 -> 400, and 47 -> 50; a
                    // negative value such as -47 becomes -40.
                    mxval = Math.Ceiling(mxval);
                    mxval = mxval * base2;
                    break;
                }
                else
                {
                    base1 = base1 * 10;
                    base2 = base2 * 10;
                }
            }

            return mxval;
        }

        public static double RoundMinValue(double mnval)
        {
            int i;
            int base1 = 100;
            int base2 = 10;

            // Same step choice as RoundMaxValue, but rounding down, so the two give an axis range
            // that encloses the data.
            for (i = 0; i < 4; i++)
            {
                if (mnval < base1)
                {
                    mnval = mnval / base2;
                    // Floor rounds down: 347 -> 300, and -47 -> -4.7 -> -5 -> -50.
                    mnval = Math.Floor(mnval);
                    mnval = mnval * base2;
                    break;
                }
                else
                {
                    base1 = base1 * 10;
                    base2 = base2 * 10;
                }
            }
            return mnval;
        }



        /// <summary>
        /// Pad 문자열 생성
        /// </summary>
        /// <param name="size"></param>
        /// <param name="fillCharAsciiCode"></param>
        /// <returns></returns>
        public static string GetStrPad(int size, byte fillCharAsciiCode = 0x30)
        {
            // Sizes of 65535 and above return an empty string; a negative size makes the byte
            // array allocation throw.
            if (size < 65535)
            {
                byte[] byteOut = new byte[size];

                for (int i = 0; i < byteOut.Length; i++)
                {
                    // Every byte gets the fill code, so size 5 with the default 0x30 gives
                    // "00000".
                    byteOut[i] = fillCharAsciiCode;
                }

                // Decoding as UTF-8 keeps ASCII fill codes as single characters; a code above 0x7F
                // would not form valid UTF-8 and would decode to U+FFFD.
                return ByteArrayToStr(byteOut);
            }
            else
            {
                return "";
            }
        }


        #endregion
    }
}
