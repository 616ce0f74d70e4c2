// Stand-in for the Vintage Story API (not the game): network channels by name on each side. A packet is
// serialized with protobuf-net and handed, deserialized, to the other side's channel of that name,
// whose handler for the packet's type runs at once (there is one in-process game, no real network).
using ProtoBuf.Meta;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.API.Common
{
    public delegate void NetworkServerMessageHandler<T>(T packet);
    public delegate void NetworkClientMessageHandler<T>(IServerPlayer fromPlayer, T packet);

    public partial interface INetworkChannel
    {
        string ChannelName { get; }
        INetworkChannel RegisterMessageType<T>();
    }

    public partial interface INetworkAPI
    {
        INetworkChannel RegisterChannel(string channelName);
        INetworkChannel GetChannel(string channelName);
    }

    public partial interface ICoreAPI
    {
        INetworkAPI Network { get; }
    }
}

namespace Vintagestory.API.Server
{
    public partial interface IServerNetworkChannel : INetworkChannel
    {
        new IServerNetworkChannel RegisterMessageType<T>();
        IServerNetworkChannel SetMessageHandler<T>(NetworkClientMessageHandler<T> handler);
        void BroadcastPacket<T>(T message, params IServerPlayer[] exceptPlayers);
        void SendPacket<T>(T message, params IServerPlayer[] players);
    }

    public partial interface IServerNetworkAPI : INetworkAPI
    {
        new IServerNetworkChannel RegisterChannel(string channelName);
        new IServerNetworkChannel GetChannel(string channelName);
    }

    public partial interface ICoreServerAPI
    {
        new IServerNetworkAPI Network { get; }
    }
}

namespace Vintagestory.API.Client
{
    public partial interface IClientNetworkChannel : INetworkChannel
    {
        new IClientNetworkChannel RegisterMessageType<T>();
        IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler);
        void SendPacket<T>(T message);
    }

    public partial interface IClientNetworkAPI : INetworkAPI
    {
        new IClientNetworkChannel RegisterChannel(string channelName);
        new IClientNetworkChannel GetChannel(string channelName);
    }

    public partial interface ICoreClientAPI
    {
        new IClientNetworkAPI Network { get; }
    }
}

namespace Vintagestory.Host
{
    /// <summary>A channel of one side: its message types, its handlers by type (every handler set for a type runs: mods may share a channel name) and every packet it received.</summary>
    public abstract partial class HostNetworkChannel : INetworkChannel
    {
        protected readonly HostNetwork network;
        protected readonly Dictionary<Type, Action<IServerPlayer, object>> handlers = new();

        protected HostNetworkChannel(HostNetwork network, string name) { this.network = network; ChannelName = name; }

        public string ChannelName { get; }
        public HashSet<Type> MessageTypes { get; } = new();
        /// <summary>Every packet received on this channel, deserialized, in order.</summary>
        public List<object> Received { get; } = new();

        public INetworkChannel RegisterMessageType<T>() { MessageTypes.Add(typeof(T)); return this; }

        /// <summary>Serializes the packet and hands the copy to the channel of the same name on the other side.</summary>
        protected void Send<T>(T message, HostNetwork to)
        {
            if (!MessageTypes.Contains(typeof(T))) throw new InvalidOperationException($"Message type {typeof(T)} not registered on channel {ChannelName}");
            using var stream = new MemoryStream();
            HostNetwork.Model.Serialize(stream, message);
            stream.Position = 0;
            var packet = (T)HostNetwork.Model.Deserialize(stream, null, typeof(T));
            // The receiving channel's handlers run inside this call, before Send returns, and they
            // always get the host's single server player as sender. In the game, a packet reaches
            // the other side's handler later, when that side processes its incoming packets.
            to.GetChannel(ChannelName)?.Receive(typeof(T), packet, network.Host.ServerPlayer);
        }

        private void Receive(Type type, object packet, IServerPlayer from)
        {
            Received.Add(packet);
            if (handlers.TryGetValue(type, out var handler)) handler(from, packet);
        }
    }

    public partial class ServerNetworkChannel : HostNetworkChannel, IServerNetworkChannel
    {
        public ServerNetworkChannel(HostNetwork network, string name) : base(network, name) { }

        IServerNetworkChannel IServerNetworkChannel.RegisterMessageType<T>() { RegisterMessageType<T>(); return this; }

        public IServerNetworkChannel SetMessageHandler<T>(NetworkClientMessageHandler<T> handler)
        {
            handlers[typeof(T)] = handlers.GetValueOrDefault(typeof(T)) + ((player, packet) => handler(player, (T)packet));
            return this;
        }

        public void BroadcastPacket<T>(T message, params IServerPlayer[] exceptPlayers)
        {
            if (network.Host.Joined && !exceptPlayers.Contains(network.Host.ServerPlayer)) Send(message, network.Host.Client.Network);
        }

        public void SendPacket<T>(T message, params IServerPlayer[] players)
        {
            // Only the host's single player can be addressed here. Other players in the list get
            // nothing, and nothing is sent before the host has joined. The game sends to each
            // listed player.
            if (network.Host.Joined && players.Contains(network.Host.ServerPlayer)) Send(message, network.Host.Client.Network);
        }
    }

    public partial class ClientNetworkChannel : HostNetworkChannel, IClientNetworkChannel
    {
        public ClientNetworkChannel(HostNetwork network, string name) : base(network, name) { }

        IClientNetworkChannel IClientNetworkChannel.RegisterMessageType<T>() { RegisterMessageType<T>(); return this; }

        public IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler)
        {
            handlers[typeof(T)] = handlers.GetValueOrDefault(typeof(T)) + ((_, packet) => handler((T)packet));
            return this;
        }

        public void SendPacket<T>(T message) => Send(message, network.Host.Server.Network);
    }

    /// <summary>The channels of one side; registering a name twice gives the same channel.</summary>
    public partial class HostNetwork : IServerNetworkAPI, IClientNetworkAPI
    {
        /// <summary>protobuf-net's model, taught the API types that packets carry.</summary>
        public static readonly RuntimeTypeModel Model = CreateModel();

        private readonly Dictionary<string, HostNetworkChannel> channels = new();
        private readonly EnumAppSide side;

        public HostNetwork(GameHost host, EnumAppSide side) { Host = host; this.side = side; }

        public GameHost Host { get; }

        private static RuntimeTypeModel CreateModel()
        {
            var model = RuntimeTypeModel.Create();
            model.Add(typeof(BlockPos), false).Add(nameof(BlockPos.X), nameof(BlockPos.Y), nameof(BlockPos.Z), nameof(BlockPos.dimension));
            model.Add(typeof(Vec3f), false).Add(nameof(Vec3f.X), nameof(Vec3f.Y), nameof(Vec3f.Z));
            model.Add(typeof(Vec3d), false).Add(nameof(Vec3d.X), nameof(Vec3d.Y), nameof(Vec3d.Z));
            return model;
        }

        public HostNetworkChannel RegisterChannel(string channelName) =>
            channels.TryGetValue(channelName, out var channel) ? channel
            : channels[channelName] = side == EnumAppSide.Server ? new ServerNetworkChannel(this, channelName) : new ClientNetworkChannel(this, channelName);

        public HostNetworkChannel GetChannel(string channelName) => channels.TryGetValue(channelName, out var channel) ? channel : null;

        INetworkChannel INetworkAPI.RegisterChannel(string channelName) => RegisterChannel(channelName);
        INetworkChannel INetworkAPI.GetChannel(string channelName) => GetChannel(channelName);
        IServerNetworkChannel IServerNetworkAPI.RegisterChannel(string channelName) => RegisterChannel(channelName) as IServerNetworkChannel;
        /// <summary>
        /// On a client-side network these casts give null, because its channels are client
        /// channels. The game hands out a server network API only on the server.
        /// </summary>
        IServerNetworkChannel IServerNetworkAPI.GetChannel(string channelName) => GetChannel(channelName) as IServerNetworkChannel;
        IClientNetworkChannel IClientNetworkAPI.RegisterChannel(string channelName) => RegisterChannel(channelName) as IClientNetworkChannel;
        IClientNetworkChannel IClientNetworkAPI.GetChannel(string channelName) => GetChannel(channelName) as IClientNetworkChannel;
    }

    public abstract partial class HostCoreApi
    {
        private HostNetwork network;
        public HostNetwork Network => network ??= new HostNetwork(Host, Side);
        INetworkAPI ICoreAPI.Network => Network;
    }

    public partial class ServerCoreApi
    {
        IServerNetworkAPI ICoreServerAPI.Network => Network;
    }

    public partial class ClientCoreApi
    {
        IClientNetworkAPI ICoreClientAPI.Network => Network;
    }
}
