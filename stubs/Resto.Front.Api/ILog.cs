// Stand-in for the POS host's API (Resto.Front.Api): the host's log.
namespace Resto.Front.Api
{
    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
    }
}
