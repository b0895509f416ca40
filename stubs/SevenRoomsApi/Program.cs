// Stand-in for the outside reservation service: starts StandInServer from the command line.
using SevenRoomsApi;

string Arg(string name, string fallback = null)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var clientId = Arg("--client-id");
var clientSecret = Arg("--client-secret");
if (clientId == null || clientSecret == null)
{
    Console.Error.WriteLine("usage: SevenRoomsApi --client-id ID --client-secret SECRET [--url URL] [--data FILE] [--page-size N]");
    return 1;
}

using var server = new StandInServer(
    Arg("--url", "http://127.0.0.1:5080/"),
    Arg("--data", Path.Combine(AppContext.BaseDirectory, "reservations.json")),
    clientId,
    clientSecret,
    int.Parse(Arg("--page-size", int.MaxValue.ToString())));
Console.WriteLine($"Reservation service stand-in listening on {server.Url}");

var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
return 0;
