// Stand-in for the Vintage Story API (not the game): the server side's api.
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public partial interface ICoreServerAPI : ICoreAPI
    {
        new IServerWorldAccessor World { get; }
        new IServerEventAPI Event { get; }
    }

    public partial interface IServerWorldAccessor : IWorldAccessor { }

    public delegate void PlayerDelegate(IServerPlayer byPlayer);

    public partial interface IServerEventAPI : IEventAPI
    {
        event PlayerDelegate PlayerJoin;
    }

    public partial interface IServerPlayer : IPlayer { }
}
