/*
 * Instrument stand-in (not the real analyser): starts the stand-in on 127.0.0.1 and runs until
 * it is stopped. Options: --core-port N (0 picks a free one), --socket-port N (10001),
 * --password TEXT (empty), --serial DEVICE (one end of a socat pty pair).
 */
using Instrument;

string Option(string name, string fallback)
{
    int index = Array.IndexOf(args, name);
    return index >= 0 && index + 1 < args.Length ? args[index + 1] : fallback;
}

using var instrument = new StandIn(int.Parse(Option("--core-port", "0")), int.Parse(Option("--socket-port", "10001")), Option("--password", ""));
instrument.Start();
string serial = Option("--serial", "");
if (serial.Length > 0) instrument.ServeSerial(serial);
Console.WriteLine($"Instrument stand-in: port mapper 127.0.0.1:111, VXI-11 core 127.0.0.1:{instrument.CorePort}, socket 127.0.0.1:{instrument.SocketPort}{(serial.Length > 0 ? ", serial " + serial : "")}");
Thread.Sleep(Timeout.Infinite);
