// Stand-in for the POS host's API (Resto.Front.Api): the host sets these before it creates a plug-in.
namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static ILog Log { get; set; }
    }
}
