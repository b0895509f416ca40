// Stand-in for the POS host's side of its API: a log that writes to the console.
using System;

namespace Resto.Front.Api.StandIn
{
    public sealed class ConsoleLog : ILog
    {
        public void Info(string message) => Console.WriteLine("[INFO] " + message);
        public void Warn(string message) => Console.WriteLine("[WARN] " + message);
    }
}
