using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using DX100Interface;
using Xunit;

/// <summary>
/// A socat pair of pseudo-terminals standing in for the cable, a device stand-in on one end (when a
/// model is given) and an open DX100_IF on the other.
/// </summary>
sealed class Bench : IDisposable
{
    static int seq;
    public readonly string App, Dev;
    public readonly DX100_IF Dxif = new DX100_IF();
    public readonly DX100Device Device;
    readonly Process socat;

    // The tests wait on pool threads while serial events and timers need pool threads too; without
    // enough of them ready a reply can be raised only after the response timeout, which is also left
    // at the library's default of 3000 ms for a loaded machine.
    static Bench() => ThreadPool.SetMinThreads(32, 32);

    public Bench(int protocol, string model, uint inputs = 0, int station = 1, int timeout = 3000, bool fullSetPort = false)
    {
        string id = Environment.ProcessId + "-" + Interlocked.Increment(ref seq);
        App = "/tmp/dx100t-app-" + id;
        Dev = "/tmp/dx100t-dev-" + id;
        socat = Process.Start("socat", $"pty,raw,echo=0,link={App} pty,raw,echo=0,link={Dev}");
        for (int i = 0; i < 100 && !(File.Exists(App) && File.Exists(Dev)); i++) Thread.Sleep(20);
        if (model != null)
        {
            Device = new DX100Device(Dev, model, protocol, station, inputs);
            Device.Start();
        }
        if (fullSetPort) Dxif.SetPort(App, protocol, 57600, 8, Parity.None, StopBits.One, timeout);
        else Dxif.SetPort(App, protocol, 57600, timeout);
        Dxif.OpenPort();
    }

    /// <summary>
    /// Starts a job and returns its report's State, Result and Message.
    /// </summary>
    public (clsReport.enmState State, clsReport.enmRegResult Result, string Message) Run(Action<DX100_IF.CallBackFunc> job)
    {
        var done = new ManualResetEventSlim();
        clsReport rep = null;
        job(r => { rep = r; done.Set(); });
        Assert.True(done.Wait(10000), "no report");
        return (rep.State, rep.Result, rep.Message);
    }

    public void Dispose()
    {
        Dxif.ClosePort();
        Device?.Dispose();
        // SIGTERM, so that socat removes its links.
        Process.Start("kill", socat.Id.ToString()).WaitForExit();
        socat.WaitForExit();
    }
}
