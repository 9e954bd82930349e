/*
 * Stand-in for one DX100 I/O module (DI100, DO100 or DIO100) on a serial line, for the example and
 * the tests. It answers Modbus RTU (0), Modbus ASCII (1) or the text protocol (2) with its own
 * framing, and keeps inputs, outputs and a 34-byte mode block. A request for another station or
 * with a bad CRC or LRC gets no answer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;

public class DX100Device : IDisposable
{
    public uint Inputs;
    public uint Outputs;
    public readonly byte[] Modes = new byte[34];
    readonly SerialPort port;
    readonly int protocol, station, numIn, numOut;
    Thread reader;
    volatile bool running;

    public DX100Device(string portName, string model, int protocol, int station, uint inputs)
    {
        port = new SerialPort(portName, 57600) { ReadTimeout = 20 };
        this.protocol = protocol;
        this.station = station;
        numIn = model == "DI100" ? 32 : model == "DIO100" ? 16 : 0;
        numOut = model == "DO100" ? 16 : model == "DIO100" ? 8 : 0;
        if (numIn == 0 && numOut == 0) throw new ArgumentException("unknown model " + model);
        Inputs = inputs;
    }

    public void Start()
    {
        port.Open();
        running = true;
        reader = new Thread(Listen) { IsBackground = true };
        reader.Start();
    }

    public void Dispose()
    {
        running = false;
        reader?.Join();
        port.Close();
    }

    /// <summary>
    /// Collects bytes until a frame ends: CR in text, CR LF in ASCII, 20 ms of silence in RTU.
    /// </summary>
    void Listen()
    {
        var frame = new List<byte>();
        var buf = new byte[256];
        while (running)
        {
            int n;
            try { n = port.Read(buf, 0, buf.Length); }
            catch (TimeoutException) { n = 0; }
            catch (Exception) { if (running) continue; return; }
            for (int i = 0; i < n; i++) frame.Add(buf[i]);
            // In this stub an RTU frame ends at the first 20 ms read timeout after data has come.
            // Modbus RTU ends a frame after 3.5 character times of silence, a fixed 1.75 ms above
            // 19200 baud, so shorter gaps are not frame ends here.
            bool end = protocol switch
            {
                0 => n == 0 && frame.Count > 0,
                1 => frame.Count > 1 && frame[^2] == '\r' && frame[^1] == '\n',
                _ => frame.Count > 0 && frame[^1] == '\r',
            };
            if (!end) continue;
            byte[] reply;
            try { reply = Answer(frame.ToArray()); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) { reply = null; }
            frame.Clear();
            if (reply != null) port.Write(reply, 0, reply.Length);
        }
    }

    public byte[] Answer(byte[] frame)
    {
        switch (protocol)
        {
            case 0:
                if (frame.Length < 4 || Crc(frame, frame.Length - 2) != (frame[^2] | frame[^1] << 8)) return null;
                byte[] pdu = Modbus(frame[..^2]);
                if (pdu == null) return null;
                int crc = Crc(pdu, pdu.Length);
                return [.. pdu, (byte)crc, (byte)(crc >> 8)];
            case 1:
                string text = Encoding.ASCII.GetString(frame);
                if (text.Length < 5 || text[0] != ':') return null;
                byte[] req = Convert.FromHexString(text[1..^2]);
                if (Lrc(req) != 0) return null;
                byte[] ans = Modbus(req[..^1]);
                if (ans == null) return null;
                return Encoding.ASCII.GetBytes(":" + Convert.ToHexString([.. ans, (byte)-Lrc(ans)]) + "\r\n");
            default:
                return Text(Encoding.ASCII.GetString(frame).TrimEnd('\r'));
        }
    }

    static int Crc(byte[] data, int len)
    {
        int crc = 0xFFFF;
        for (int i = 0; i < len; i++)
        {
            crc ^= data[i];
            for (int b = 0; b < 8; b++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
        }
        return crc;
    }

    static byte Lrc(byte[] data)
    {
        int sum = 0;
        foreach (byte b in data) sum += b;
        return (byte)sum;
    }

    static byte[] Bits(uint value, int count)
    {
        var bytes = new byte[(count + 7) / 8];
        for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)(value >> (8 * i));
        return bytes;
    }

    /// <summary>
    /// Answers a Modbus request without its check bytes, or null for another station.
    /// </summary>
    byte[] Modbus(byte[] req)
    {
        if (req.Length < 6 || req[0] != station) return null;
        byte id = req[0], fn = req[1];
        int addr = req[2] << 8 | req[3], qty = req[4] << 8 | req[5];
        byte[] Error(byte code) => [id, (byte)(fn | 0x80), code];
        byte[] Data(byte[] data) => [id, fn, (byte)data.Length, .. data];
        switch (fn)
        {
            case 1:
            case 2:
                int count = fn == 1 ? numOut : numIn;
                // A quantity of 0 passes this check in this stub and gets an answer with no data
                // bytes. The Modbus standard answers a quantity below 1 with exception code 3.
                if (count == 0 || addr + qty > count) return Error(2);
                uint bits = (fn == 1 ? Outputs : Inputs) >> addr;
                if (qty < 32) bits &= (1u << qty) - 1;
                return Data(Bits(bits, qty));
            case 3:
                if (numOut == 0 || addr * 2 + qty * 2 > Modes.Length) return Error(2);
                return Data(Modes[(addr * 2)..(addr * 2 + qty * 2)]);
            case 5:
                if (addr >= numOut) return Error(2);
                // Any value other than 0xFF00 clears the output in this stub. The Modbus standard
                // accepts only 0xFF00 or 0x0000 for function 5 and answers other values with
                // exception code 3.
                if (qty == 0xFF00) Outputs |= 1u << addr;
                else Outputs &= ~(1u << addr);
                return req;
            case 0x0F:
                if (numOut == 0 || addr + qty > numOut) return Error(2);
                for (int i = 0; i < qty; i++)
                {
                    uint bit = 1u << (addr + i);
                    if ((req[7 + i / 8] >> (i % 8) & 1) != 0) Outputs |= bit;
                    else Outputs &= ~bit;
                }
                return req[..6];
            case 0x10:
                if (numOut == 0 || addr * 2 + qty * 2 > Modes.Length) return Error(2);
                Array.Copy(req, 7, Modes, addr * 2, qty * 2);
                return req[..6];
            default:
                return Error(1);
        }
    }

    static string Bcc(string hex)
    {
        int sum = 0;
        for (int i = 0; i + 1 < hex.Length; i += 2) sum += Convert.ToByte(hex.Substring(i, 2), 16);
        return ((byte)-sum).ToString("X2");
    }

    /// <summary>
    /// Answers a text request without its CR, or null for another station.
    /// </summary>
    byte[] Text(string req)
    {
        if (req.Length < 3 || req[0] != '@' || !int.TryParse(req.AsSpan(1, 2), NumberStyles.HexNumber, null, out int id) || id != station)
            return null;
        string body = req[3..];
        string payload = null;
        try
        {
            if (body == "RDIH" && numIn > 0)
                payload = numIn == 32 ? Inputs.ToString("X8") : (Inputs & 0xFFFF).ToString("X4");
            else if (body == "RDOH" && numOut > 0)
                payload = Outputs.ToString(numOut == 16 ? "X4" : "X2");
            else if (body.StartsWith("WDOX") && numOut > 0)
            {
                string[] mv = body[4..].Split(',');
                uint mask = uint.Parse(mv[0], NumberStyles.HexNumber), value = uint.Parse(mv[1], NumberStyles.HexNumber);
                Outputs = (Outputs & ~mask | value & mask) & ((1u << numOut) - 1);
                payload = "";
            }
            else if (body.StartsWith("REE") && numOut > 0)
            {
                int addr = Convert.ToInt32(body.Substring(3, 4), 16), len = Convert.ToInt32(body.Substring(7, 4), 16);
                if (body.Length == 11 && addr + len <= Modes.Length)
                {
                    string hex = Convert.ToHexString(Modes, addr, len);
                    payload = hex + Bcc(hex);
                }
            }
            else if (body.StartsWith("WEE") && numOut > 0)
            {
                string data = body[3..^2];
                int addr = Convert.ToInt32(data.Substring(0, 4), 16);
                byte[] bytes = Convert.FromHexString(data[8..]);
                if (Bcc(data) == body[^2..] && addr + bytes.Length <= Modes.Length)
                {
                    bytes.CopyTo(Modes, addr);
                    payload = "";
                }
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            payload = null;
        }
        return Encoding.ASCII.GetBytes(req[..3] + (payload == null ? "80" : "55" + payload) + "\r");
    }
}
