// Stand-in for one DX100 module on a serial line: dotnet run -- PORT MODEL PROTOCOL STATION [INPUTS]
using System;
using System.Globalization;
using System.Threading;

if (args.Length < 4)
{
    Console.Error.WriteLine("usage: PORT MODEL(DI100|DO100|DIO100) PROTOCOL(0|1|2) STATION [INPUTS(hex)]");
    return 2;
}
uint inputs = args.Length > 4 ? uint.Parse(args[4], NumberStyles.HexNumber) : 0;
using var device = new DX100Device(args[0], args[1], int.Parse(args[2]), int.Parse(args[3]), inputs);
device.Start();
Console.WriteLine($"{args[1]} station {args[3]} protocol {args[2]} on {args[0]}");
Thread.Sleep(Timeout.Infinite);
return 0;
