using System.Collections.Generic;

namespace Resto.Front.Api.SevenRoomsPlugin.Services
{
    /// <summary>The normalized decision of the status-transition engine, to be
    /// translated into repository writes.
    /// </summary>
    internal sealed class StatusTransitionDecision
    {
        /// <summary>
        /// Exactly one decision per evaluation; the shared static instances carry only an action
        /// and leave every other property null.
        /// </summary>
        public TransitionAction Action { get; }

        /// <summary>Tables of the reservation (non-null only when Action is CreateOrder or WaitForOrder).</summary>
        public List<string> Tables { get; }

        /// <summary>UTC timestamp when the guest arrived.</summary>
        public string ArrivedAtUtc { get; }

        /// <summary>UTC expiry time for the table wait (null unless Action is WaitForOrder).</summary>
        public string ExpireAtUtc { get; }

        /// <summary>
        /// Used only by the static payload-free decisions, which are immutable and safe to share.
        /// </summary>
        private StatusTransitionDecision(TransitionAction action)
        {
            Action = action;
        }

        private StatusTransitionDecision(TransitionAction action, List<string> tables, string arrivedAtUtc, string expireAtUtc)
        {
            Action = action;
            Tables = tables;
            ArrivedAtUtc = arrivedAtUtc;
            ExpireAtUtc = expireAtUtc;
        }

        /// <summary>
        /// ExpireAtUtc is always null for an opened order, because only waiting has a deadline.
        /// </summary>
        public static StatusTransitionDecision OpenOrder(List<string> tables, string arrivedAtUtc)
        {
            return new StatusTransitionDecision(TransitionAction.CreateOrder, tables, arrivedAtUtc, null);
        }

        /// <summary>
        /// The expiry bounds how long the table waits for an order before the wait can be cleared.
        /// </summary>
        public static StatusTransitionDecision WaitForOrderOn(List<string> tables, string arrivedAtUtc, string expireAtUtc)
        {
            return new StatusTransitionDecision(TransitionAction.WaitForOrder, tables, arrivedAtUtc, expireAtUtc);
        }

        public static readonly StatusTransitionDecision NoAction = new StatusTransitionDecision(TransitionAction.None);

        public static readonly StatusTransitionDecision Cancelled = new StatusTransitionDecision(TransitionAction.MarkCancelled);

        public static readonly StatusTransitionDecision ClearWait = new StatusTransitionDecision(TransitionAction.ClearWaiting);
    }
}
