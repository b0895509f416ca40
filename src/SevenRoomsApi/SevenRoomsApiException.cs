/*
 * Exception for SevenRooms failures: authentication that fails or returns no token, calls made
 * before authenticating, and non-success HTTP replies.
 */
using System;

namespace Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi
{
    public class SevenRoomsApiException : Exception
    {
        public SevenRoomsApiException(string message)
            : base(message)
        {
        }

        public SevenRoomsApiException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
