// Stand-in for the Vintage Story API (not the game): the client side's api.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public partial interface ICoreClientAPI : ICoreAPI
    {
        new IClientWorldAccessor World { get; }
        new IClientEventAPI Event { get; }
        bool IsSinglePlayer { get; }
    }

    public partial interface IClientWorldAccessor : IWorldAccessor
    {
        IClientPlayer Player { get; }
    }

    public partial interface IClientEventAPI : IEventAPI { }

    public partial interface IClientPlayer : IPlayer { }
}
