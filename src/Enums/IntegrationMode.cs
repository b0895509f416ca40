/*
 * Values of the AutoTableOpenMode setting; Disabled is zero, the default.
 */
namespace Resto.Front.Api.SevenRoomsPlugin.Enums
{
    public enum IntegrationMode
    {
        Disabled,
        Silent
    }
}
