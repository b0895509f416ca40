namespace Resto.Front.Api.SevenRoomsPlugin.Enums
{
    /// <summary>Where a reservation stands in matching to a POS order.</summary>
    public enum MatchState
    {
        New,
        Matched,
        WaitingTableOpen
    }
}
