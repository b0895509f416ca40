/*
 * Five named actions, None first and so the default value.
 */
namespace Resto.Front.Api.SevenRoomsPlugin.Services
{
    internal enum TransitionAction
    {
        None,
        CreateOrder,
        WaitForOrder,
        MarkCancelled,
        ClearWaiting
    }
}
