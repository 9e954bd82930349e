// Runs a DX100 module's jobs over a serial port: dotnet run -- PORT MODEL PROTOCOL STATION
using System;
using System.Threading;
using DX100Interface;

if (args.Length < 4)
{
    Console.Error.WriteLine("usage: PORT MODEL(DI100|DO100|DIO100) PROTOCOL(0|1|2) STATION");
    return 2;
}
// The station number selects which module on the line answers; int.Parse throws on text that is
// not a whole number, before the port is opened.
int sID = int.Parse(args[3]);
var dxif = new DX100_IF();
// The arguments are port name, protocol, baud rate and timeout. Run waits 5000 ms, well past this
// 1000, so a silent module still gives a timeout report rather than "no report".
dxif.SetPort(args[0], int.Parse(args[2]), 57600, 1000);
dxif.OpenPort();

// Starts a job, waits for its report and prints it with the values that came back.
void Run(string name, Action<DX100_IF.CallBackFunc> job, Func<string> values)
{
    var done = new ManualResetEventSlim();
    clsReport rep = null;
    // The callback may run on another thread. It stores the report before Set, so once Wait
    // succeeds rep is filled in.
    job(r => { rep = r; done.Set(); });
    if (!done.Wait(5000)) { Console.WriteLine($"{name}: no report"); return; }
    // values is called only after the report, so it shows the fields the job has just updated.
    Console.WriteLine($"{name}: State={rep.State} Result={rep.Result} Message={rep.Message} {values()}");
}
string Times(Func<int, int> ht, int n)
{
    var s = "";
    // For example, n = 3 with hold times 1, 2, 3 builds "1 2 3 ", which is trimmed to "HT=1 2 3".
    for (int i = 0; i < n; i++) s += ht(i) + " ";
    return "HT=" + s.TrimEnd();
}
byte[] hold = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };

// A model other than these three matches no case, so no job runs and the program closes the port
// and exits with 0.
switch (args[1])
{
    case "DI100":
        var di = new DI100(dxif);
        Run("ReadDI", cbf => di.ReadDI(sID, cbf), () => $"DI={di.di_val:X8} DI0={di.GetDI(0)} DI31={di.GetDI(31)}");
        break;
    case "DO100":
        var dout = new DO100(dxif);
        Func<string> doValues = () => $"DO={dout.do_val:X4}";
        Func<string> modeValues = () => $"Mode={dout.do_mode:X4} {Times(dout.GetHT, 16)}";
        Run("ReadDO", cbf => dout.ReadDO(sID, cbf), doValues);
        Run("WriteDOs 1234", cbf => dout.WriteDOs(sID, cbf, 0x1234), doValues);
        Run("WriteDO 3,1", cbf => dout.WriteDO(sID, cbf, 3, 1), doValues);
        // A fresh DO100 holds nothing from the writes, so the read that follows shows only what
        // the module returned.
        dout = new DO100(dxif);
        Run("ReadDO", cbf => dout.ReadDO(sID, cbf), doValues);
        Run("WriteMode 0105", cbf => dout.WriteMode(sID, cbf, 0x0105, hold), modeValues);
        dout = new DO100(dxif);
        Run("ReadMode", cbf => dout.ReadMode(sID, cbf), modeValues);
        break;
    case "DIO100":
        var dio = new DIO100(dxif);
        Func<string> dioValues = () => $"DI={dio.di_val:X4} DO={dio.do_val:X2}";
        Func<string> dioModes = () => $"Mode={dio.do_mode:X2} {Times(dio.GetHT, 8)}";
        Run("ReadDIO", cbf => dio.ReadDIO(sID, cbf), dioValues);
        Run("WriteDOs 81", cbf => dio.WriteDOs(sID, cbf, 0x81), dioValues);
        Run("WriteDO 2,1", cbf => dio.WriteDO(sID, cbf, 2, 1), dioValues);
        dio = new DIO100(dxif);
        Run("ReadDIO", cbf => dio.ReadDIO(sID, cbf), dioValues);
        // Only the first eight hold times are sent, matching the eight that Times reads back for a
        // DIO100.
        Run("WriteMode 05", cbf => dio.WriteMode(sID, cbf, 0x05, hold[..8]), dioModes);
        dio = new DIO100(dxif);
        Run("ReadMode", cbf => dio.ReadMode(sID, cbf), dioModes);
        break;
}
dxif.ClosePort();
return 0;
