// The example host: plays the POS host's part, loading the plug-in and reading cashier actions from standard input.
using System.Globalization;
using Resto.Front.Api;
using Resto.Front.Api.SevenRoomsPlugin;
using Resto.Front.Api.StandIn;

var orders = new OrderStore();
var byNumber = new Dictionary<int, Order>();
PluginContext.Operations = orders;
PluginContext.Log = new ConsoleLog();
// The constructor authenticates and runs the first reservation sync before the loop starts. The
// using declaration disposes the plug-in when standard input ends, which sends the basket items
// still queued before the program exits.
using var plugin = new SevenRoomsPlugin();

string line;
while ((line = Console.ReadLine()) != null)
{
    // Runs of spaces give no empty words, so a blank line gives an empty array and matches the []
    // case.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        Order order;
        switch (words)
        {
            case ["order", var number, var waiter, .. var items]:
                order = orders.OpenOrder(int.Parse(number), waiter, items.Select(ParseItem).ToArray());
                // A reused order number replaces the earlier entry, so later actions on that
                // number reach the newer order.
                byNumber[order.Number] = order;
                break;
            case ["link", var number, var reservationId]:
                order = byNumber[int.Parse(number)];
                // The order's current ExternalData goes in as the previous reservation, or null
                // when it is empty.
                plugin.ReservationLinkService.Link(order, reservationId, string.IsNullOrEmpty(order.ExternalData) ? null : order.ExternalData);
                break;
            case ["unlink", var number]:
                order = byNumber[int.Parse(number)];
                if (string.IsNullOrEmpty(order.ExternalData))
                {
                    Console.WriteLine($"Order {order.Number} is not linked to a reservation");
                    // Continue skips the status line, since nothing was changed.
                    continue;
                }
                plugin.ReservationLinkService.Unlink(order, order.ExternalData);
                break;
            case []:
                continue;
            default:
                Console.WriteLine("Actions: order <number> <waiter> <name>*<quantity>@<price> ... | link <order> <reservationId> | unlink <order>");
                continue;
        }
        Console.WriteLine($"Order {order.Number}: ExternalData={order.ExternalData} ExternalNumber={order.ExternalNumber}");
    }
    catch (Exception ex) when (ex is FormatException || ex is KeyNotFoundException)
    {
        // Only bad numbers or items and unknown order numbers are reported and skipped here; any
        // other exception ends the loop.
        Console.WriteLine($"Cannot do '{line}': {ex.Message}");
    }
}

static OrderItem ParseItem(string text)
{
    var parts = text.Split('*', '@');
    if (parts.Length != 3)
        throw new FormatException($"item '{text}' is not <name>*<quantity>@<price>");
    return new OrderItem { Name = parts[0], Amount = decimal.Parse(parts[1], CultureInfo.InvariantCulture), Price = decimal.Parse(parts[2], CultureInfo.InvariantCulture) };
}
