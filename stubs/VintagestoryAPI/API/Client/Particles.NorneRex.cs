// Stand-in for the Vintage Story API (not the game): particles. There is no renderer: the client world
// keeps every particle spawn it is asked for, so the host can count and read them.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public enum EnumParticleModel { Quad, Cube }

    public partial class SimpleParticleProperties
    {
        public Vec3d MinPos = new Vec3d();
        public Vec3d AddPos = new Vec3d();
        public Vec3f MinVelocity = new Vec3f();
        public Vec3f AddVelocity = new Vec3f();
        public float MinSize = 1, MaxSize = 1;
        public float LifeLength = 1;
        public float MinQuantity = 1, AddQuantity;
        public int Color;
        public float GravityEffect = 1;
        public bool WithTerrainCollision = true, SelfPropelled, RandomVelocityChange, WindAffected;
        public EnumParticleModel ParticleModel = EnumParticleModel.Cube;

        public SimpleParticleProperties Clone(IWorldAccessor worldForResolve) => new SimpleParticleProperties
        {
            MinPos = MinPos.Clone(), AddPos = AddPos.Clone(),
            MinVelocity = new Vec3f(MinVelocity.X, MinVelocity.Y, MinVelocity.Z), AddVelocity = new Vec3f(AddVelocity.X, AddVelocity.Y, AddVelocity.Z),
            MinSize = MinSize, MaxSize = MaxSize, LifeLength = LifeLength, MinQuantity = MinQuantity, AddQuantity = AddQuantity,
            Color = Color, GravityEffect = GravityEffect, WithTerrainCollision = WithTerrainCollision, SelfPropelled = SelfPropelled,
            RandomVelocityChange = RandomVelocityChange, WindAffected = WindAffected, ParticleModel = ParticleModel,
        };
    }

    public partial interface IClientWorldAccessor
    {
        void SpawnParticles(SimpleParticleProperties particlePropertiesProvider, IPlayer dualCallByPlayer = null);
    }
}

namespace Vintagestory.API.MathTools
{
    public static partial class ColorUtil
    {
        /// <summary>The colour packed as the game's ints: alpha in the top byte, then blue, green and red.</summary>
        public static int ToRgba(int alpha, int red, int green, int blue) => (alpha << 24) | (blue << 16) | (green << 8) | red;
    }
}

namespace Vintagestory.Host
{
    public partial class ClientWorld
    {
        /// <summary>Every particle spawn asked for, in order.</summary>
        public List<Vintagestory.API.Client.SimpleParticleProperties> Particles { get; } = new();

        public void SpawnParticles(Vintagestory.API.Client.SimpleParticleProperties particlePropertiesProvider, IPlayer dualCallByPlayer = null) =>
            Particles.Add(particlePropertiesProvider);
    }
}
