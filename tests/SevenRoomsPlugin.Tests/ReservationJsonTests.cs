/*
 * Checks that a reservation's table_numbers field is read as a one-element array from a single
 * JSON string, as-is from an array, and as null from null.
 */
using Newtonsoft.Json;
using Resto.Front.Api.SevenRoomsPlugin.SevenRoomsApi.DTO.Reservations;
using Xunit;

namespace Resto.Front.Api.SevenRoomsPlugin.Tests
{
    public class ReservationJsonTests
    {
        [Fact]
        public void TableNumbersReadFromStringArrayOrNull()
        {
            // Builds the smallest JSON body that holds only an id and the table_numbers value
            // under test.
            Reservation Read(string tables) =>
                JsonConvert.DeserializeObject<Reservation>("{\"id\":\"r1\",\"table_numbers\":" + tables + "}");

            Assert.Equal(new[] { "12" }, Read("\"12\"").TableNumbers);
            Assert.Equal(new[] { "3", "4" }, Read("[\"3\",\"4\"]").TableNumbers);
            Assert.Null(Read("null").TableNumbers);
        }
    }
}
