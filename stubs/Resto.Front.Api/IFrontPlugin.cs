// Stand-in for the POS host's API (Resto.Front.Api): what the host creates when it loads a plug-in.
using System;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }
}
