using NorneRex.Utilities;
using System.Numerics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace NorneRex.Particles;

// Draws group-based bee particles for an active bee using the body/head/tail/wing parameters below.
// One particle group represents one bee, and its position is built from the hidden particle center position and velocity.
// Body, head, tail, and wings are separate particle groups because each part needs separate particle settings.
// Separate particle settings are needed for each part because each part needs different sizes, colors, positions, and offsets.
public static class BeeVisualParticleRenderer
{
    /// <summary>
    /// Template created on first use. Every part works on a clone, so changes to a part never reach
    /// the template.
    /// </summary>
    private static SimpleParticleProperties? _baseProperties;

    /// <summary>
    /// Each particle lives 0.02 seconds, so a bee stays visible only while Spawn keeps being called
    /// for it. Gravity, wind and collision are off, so particles move only with the velocity given.
    /// </summary>
    private static SimpleParticleProperties BaseProperties =>
        _baseProperties ??= new()
        {
            MinPos = new(),
            MinVelocity = new(),
            MinSize = 0.5f,
            MaxSize = 0.5f,
            LifeLength = 0.02f,
            WithTerrainCollision = false,
            ParticleModel = EnumParticleModel.Quad,
            MinQuantity = 1,
            AddQuantity = 0,
            Color = ColorUtil.ToRgba(
                alpha: 255,
                red: 180,
                green: 160,
                blue: 0
            ),
            GravityEffect = 0,
            SelfPropelled = false,
            RandomVelocityChange = false,
            WindAffected = false,
        };

    // Tweakable offset settings for the body particle.
    // Keep these aligned with the hidden movement center.
    public static float BodyOffsetDivider { get; set; } = 32f;

    // Main tweakable offset settings for the head particle.
    // Raising HeadOffsetMultiplier moves the head farther forward along the bee's movement direction.
    public static float HeadOffsetMultiplier { get; set; } = 1f;

    // Main tweakable offset settings for the tail particle.
    // Raising TailOffsetMultiplier moves the tail farther backward along the bee's movement direction.
    public static float TailOffsetMultiplier { get; set; } = 1f;

    // Extra tweakable vertical offset for the head particle.
    // Raising HeadVerticalOffsetMultiplier moves the head higher or lower.
    public static float HeadVerticalOffsetMultiplier { get; set; } = 0.5f;

    // Extra tweakable vertical offset for the tail particle.
    // Raising TailVerticalOffsetMultiplier moves the tail higher or lower.
    public static float TailVerticalOffsetMultiplier { get; set; } = 0.5f;

    // Tweakable settings for the wings.
    // Wings use flat square particles.
    // WingHorizontalOffsetMultiplier changes how far each wing is pushed to the side from the movement center.
    // WingForwardOffsetMultiplierWhenFlap / WingForwardOffsetMultiplierWhenRest control how much the wings are pushed along the movement direction during the two wing phases.
    // WingVerticalOffsetMultiplierWhenFlap / WingVerticalOffsetMultiplierWhenRest control the extra vertical offset of the wings during the two wing phases.
    // WingPosRandomness adds a small random scatter to the wing position.
    // WingSize changes the flat square particle size.
    public static float WingSize { get; set; } = 0.28f;
    /// <summary>
    /// With the base size 0.5 and divider 32 the offset unit is 0.015625. The default flap
    /// multiplier of -2 therefore puts the wings about 0.031 behind the centre.
    /// </summary>
    public static float WingHorizontalOffsetMultiplier { get; set; } = 1f;
    public static float WingForwardOffsetMultiplierWhenFlap { get; set; } = -2f;
    public static float WingForwardOffsetMultiplierWhenRest { get; set; } = -1f;
    public static float WingVerticalOffsetMultiplierWhenFlap { get; set; } = 0f;
    public static float WingVerticalOffsetMultiplierWhenRest { get; set; } = 1f;
    public static Vec3d WingPosRandomness { get; set; } = new Vec3d(1, 0, 1) * 0.005;

    // Tweakable offset settings for the eyes.
    // Eyes are black flat square particles placed near the front of the square head.
    // EyeForwardOffsetMultiplier moves them farther to the front.
    // EyeHorizontalOffsetMultiplier moves them farther to the left and right.
    // EyeVerticalOffsetMultiplier changes the eyes' height.
    // EyeSize changes the flat square particle size.
    public static float EyeSize { get; set; } = 0.18f;
    public static float EyeForwardOffsetMultiplier { get; set; } = 1.7f;
    public static float EyeHorizontalOffsetMultiplier { get; set; } = 0.5f;
    public static float EyeVerticalOffsetMultiplier { get; set; } = 0.6f;

    // Tweakable offset settings for the antennae.
    // Antennae are black flat square particles stacked from bottom to top along the vertical axis.
    // The stack stays off to the side and above the head.
    // AntennaForwardOffsetMultiplier moves the stack farther forward.
    // AntennaHorizontalOffsetMultiplier spreads the two antennae apart.
    // AntennaVerticalStartMultiplier lifts the first particle above the head.
    // AntennaVerticalStepMultiplier sets the spacing between segments.
    // AntennaSize changes the flat square particle size.
    public static float AntennaSize { get; set; } = 0.12f;
    public static int AntennaSegments { get; set; } = 5;
    public static float AntennaForwardOffsetMultiplier { get; set; } = 1.5f;
    public static float AntennaHorizontalOffsetMultiplier { get; set; } = 0.35f;
    public static float AntennaVerticalStartMultiplier { get; set; } = 0.9f;
    public static float AntennaVerticalStepMultiplier { get; set; } = 0.3f;

    private enum WingSide
    {
        Left,
        Right,
    }

    // Creates and spawns one bee from the hidden particle center position and its movement values.
    public static void Spawn(IClientWorldAccessor world, BlockPos hivePosition, IBeeParticle bee, bool? eyesAndAntennaeEnabled = null)
    {
        // The position is hive-relative; each part adds hivePosition to reach world space.
        var relativePosition = bee.Position;
        var velocity = bee.Velocity;

        var bodyProps = SpawnBody(world, hivePosition, relativePosition, velocity);

        // Head, tail, and wings are placed along the body movement direction and converted into world position.
        var movementDirectionRaw = bee.AccelerationDirection;
        // Y is dropped so the parts stay level. Vertical motion or standing still falls back to
        // facing +Z.
        movementDirectionRaw.Y = 0;
        var movementDirection =
            movementDirectionRaw.Length() > 0.001f
                ? Vector3.Normalize(movementDirectionRaw)
                : Vector3.UnitZ;

        // This offset scales how far the parts sit from the body center.
        var offset = bodyProps.MinSize / BodyOffsetDivider;
        // Both wings use the same phase, so they flap together.
        var wingPhase = bee.GetWingPhase();

        // Example with the base size 0.5: the head sits 0.015625 forward and 0.0078 up, and the
        // tail sits the same amounts back and down.
        SpawnHead(world, hivePosition, relativePosition, velocity, movementDirection, offset, bodyProps.MinSize);
        SpawnTail(world, hivePosition, relativePosition, velocity, movementDirection, offset, bodyProps.MinSize);
        SpawnWing(world, hivePosition, relativePosition, velocity, movementDirection, offset, bodyProps.MinSize, wingPhase, WingSide.Left);
        SpawnWing(world, hivePosition, relativePosition, velocity, movementDirection, offset, bodyProps.MinSize, wingPhase, WingSide.Right);

        // An explicit argument overrides the player's config setting.
        if (eyesAndAntennaeEnabled ?? Config.Instance.EyesAndAntennaeEnabled)
        {
            SpawnEyes(world, hivePosition, relativePosition, velocity, movementDirection, offset, bodyProps.MinSize);
            SpawnAntennae(world, hivePosition, relativePosition, velocity, movementDirection, offset, bodyProps.MinSize);
        }
    }

    private static SimpleParticleProperties SpawnBody(
        IClientWorldAccessor world,
        BlockPos hivePosition,
        Vector3 relativePosition,
        Vector3 velocity)
    {
        var properties = BaseProperties.Clone(world);

        properties.MinPos = new Vec3d(relativePosition.X, relativePosition.Y, relativePosition.Z).Add(hivePosition);

        // Every part gets the same velocity, so the parts drift together over their short life.
        properties.MinVelocity = new Vec3f(
            velocity.X,
            velocity.Y,
            velocity.Z
        )
            ;

        world.SpawnParticles(properties);

        return properties;
    }

    private static void SpawnHead(
        IClientWorldAccessor world,
        BlockPos hivePosition,
        Vector3 relativePosition,
        Vector3 velocity,
        Vector3 direction,
        double offset,
        float bodySize)
    {
        var properties = BaseProperties.Clone(world);
        properties.Color = ColorUtil.ToRgba(
            alpha: 255,
            red: 0,
            green: 0,
            blue: 0
        );

        properties.MinPos = new Vec3d(
            relativePosition.X + direction.X * offset * HeadOffsetMultiplier,
            relativePosition.Y + bodySize / BodyOffsetDivider * HeadVerticalOffsetMultiplier,
            relativePosition.Z + direction.Z * offset * HeadOffsetMultiplier
        ).Add(hivePosition);

        properties.MinVelocity = new Vec3f(
            velocity.X,
            velocity.Y,
            velocity.Z
        )
            ;

        world.SpawnParticles(properties);
    }

    private static void SpawnTail(
        IClientWorldAccessor world,
        BlockPos hivePosition,
        Vector3 relativePosition,
        Vector3 velocity,
        Vector3 direction,
        double offset,
        float bodySize)
    {
        var properties = BaseProperties.Clone(world);
        properties.Color = ColorUtil.ToRgba(
            alpha: 255,
            red: 0,
            green: 0,
            blue: 0
        );

        properties.MinPos = new Vec3d(
            relativePosition.X - direction.X * offset * TailOffsetMultiplier,
            relativePosition.Y - bodySize / BodyOffsetDivider * TailVerticalOffsetMultiplier,
            relativePosition.Z - direction.Z * offset * TailOffsetMultiplier
        ).Add(hivePosition);

        properties.MinVelocity = new Vec3f(
            velocity.X,
            velocity.Y,
            velocity.Z
        )
            ;

        world.SpawnParticles(properties);
    }

    // Places one side of the wings on the left or right of the movement direction.
    // The wing phase switches between the flap and rest forward/vertical multipliers.
    private static void SpawnWing(
        IClientWorldAccessor world,
        BlockPos hivePosition,
        Vector3 relativePosition,
        Vector3 velocity,
        Vector3 direction,
        double offset,
        float bodySize,
        bool wingPhase,
        WingSide side)
    {
        // For a direction of +Z the left side is -X. Since the direction is a horizontal unit
        // vector, this side vector is unit length as well.
        var sideOffset =
            side is WingSide.Left
                ? new Vector3(-direction.Z, 0, direction.X)
                : new Vector3(direction.Z, 0, -direction.X);

        var properties = CreateWingProps(world);

        var forwardOffsetMultiplier =
            wingPhase
                ? WingForwardOffsetMultiplierWhenFlap
                : WingForwardOffsetMultiplierWhenRest;

        var verticalOffsetMultiplier =
            wingPhase
                ? WingVerticalOffsetMultiplierWhenFlap
                : WingVerticalOffsetMultiplierWhenRest;

        // Wings are offset along their side direction and along the shared forward/back direction (wing phase).
        properties.MinPos = new Vec3d(
            relativePosition.X + sideOffset.X * offset * WingHorizontalOffsetMultiplier + direction.X * offset * forwardOffsetMultiplier,
            relativePosition.Y + bodySize / BodyOffsetDivider * verticalOffsetMultiplier,
            relativePosition.Z + sideOffset.Z * offset * WingHorizontalOffsetMultiplier + direction.Z * offset * forwardOffsetMultiplier
        ).Add(hivePosition)
            .Add(WingPosRandomness * -0.5);

        // MinPos was moved back by half the randomness, so the scatter of up to 0.005 is centred:
        // ±0.0025 in X and Z.
        properties.AddPos = WingPosRandomness;

        properties.MinVelocity = new Vec3f(
            velocity.X,
            velocity.Y,
            velocity.Z
        )
            ;

        world.SpawnParticles(properties);
    }

    // Places the two eyes in front of the head.
    // EyeSize sets the flat square particle size.
    // EyeForwardOffsetMultiplier sets how far the eyes are from the body center along the movement direction.
    // EyeHorizontalOffsetMultiplier sets how far each eye is from the body center horizontally.
    // EyeVerticalOffsetMultiplier sets the eyes' height.
    private static void SpawnEyes(
        IClientWorldAccessor world,
        BlockPos hivePosition,
        Vector3 relativePosition,
        Vector3 velocity,
        Vector3 direction,
        double offset,
        float bodySize)
    {
        var sideOffset = new Vector3(-direction.Z, 0, direction.X);

        // Reached only with a zero direction, which Spawn never passes.
        if (sideOffset.Length() < 0.001f)
        {
            return;
        }

        sideOffset = Vector3.Normalize(sideOffset);

        var forwardOffset = direction * (float)offset * EyeForwardOffsetMultiplier;
        var verticalOffset = bodySize / BodyOffsetDivider * EyeVerticalOffsetMultiplier;
        // With the base size 0.5 the eyes sit about 0.027 forward and 0.0078 to each side.
        var horizontalOffset = sideOffset * (float)offset * EyeHorizontalOffsetMultiplier;

        // Right eye.
        var rightProps = CreateEyeProps(world);

        rightProps.MinPos = new Vec3d(
            relativePosition.X + forwardOffset.X + horizontalOffset.X,
            relativePosition.Y + verticalOffset,
            relativePosition.Z + forwardOffset.Z + horizontalOffset.Z
        ).Add(hivePosition);

        rightProps.MinVelocity = new Vec3f(
            velocity.X,
            velocity.Y,
            velocity.Z
        )
            ;

        world.SpawnParticles(rightProps);

        // Left eye.
        var leftProps = CreateEyeProps(world);

        leftProps.MinPos = new Vec3d(
            relativePosition.X + forwardOffset.X - horizontalOffset.X,
            relativePosition.Y + verticalOffset,
            relativePosition.Z + forwardOffset.Z - horizontalOffset.Z
        ).Add(hivePosition);

        leftProps.MinVelocity = new Vec3f(
            velocity.X,
            velocity.Y,
            velocity.Z
        )
            ;

        world.SpawnParticles(leftProps);
    }

    // Places the antennae as a vertical stack above the head, on the left and right sides.
    // AntennaHorizontalOffsetMultiplier spreads the two antennae apart.
    // AntennaVerticalStartMultiplier lifts the first particle above the head.
    // AntennaVerticalStepMultiplier sets the spacing between segments.
    // AntennaForwardOffsetMultiplier pushes the stack farther forward.
    private static void SpawnAntennae(
        IClientWorldAccessor world,
        BlockPos hivePosition,
        Vector3 relativePosition,
        Vector3 velocity,
        Vector3 direction,
        double offset,
        float bodySize)
    {
        var sideOffset = new Vector3(-direction.Z, 0, direction.X);

        if (sideOffset.Length() < 0.001f)
        {
            return;
        }

        sideOffset = Vector3.Normalize(sideOffset);

        var forwardOffset = direction * (float)offset * AntennaForwardOffsetMultiplier;
        var horizontalOffset = sideOffset * (float)offset * AntennaHorizontalOffsetMultiplier;
        var verticalStart = bodySize / BodyOffsetDivider * AntennaVerticalStartMultiplier;

        for (var i = 0; i < AntennaSegments; i++)
        {
            // With the base size 0.5 the first segment is 0.0141 up and each next one 0.0047
            // higher, so the fifth is at about 0.0328.
            var verticalOffset = verticalStart + bodySize / BodyOffsetDivider * AntennaVerticalStepMultiplier * i;

            // Right antenna.
            var rightProps = CreateEyeProps(world);

            // Eye props supply the colour; only the size is changed for antennae.
            rightProps.MinSize = AntennaSize;
            rightProps.MaxSize = AntennaSize;

            rightProps.MinPos = new Vec3d(
                relativePosition.X + forwardOffset.X + horizontalOffset.X,
                relativePosition.Y + verticalOffset,
                relativePosition.Z + forwardOffset.Z + horizontalOffset.Z
            ).Add(hivePosition);

            rightProps.MinVelocity = new Vec3f(
                velocity.X,
                velocity.Y,
                velocity.Z
            )
                ;

            world.SpawnParticles(rightProps);

            // Left antenna.
            var leftProps = rightProps.Clone(world);

            leftProps.MinPos = new Vec3d(
                relativePosition.X + forwardOffset.X - horizontalOffset.X,
                relativePosition.Y + verticalOffset,
                relativePosition.Z + forwardOffset.Z - horizontalOffset.Z
            ).Add(hivePosition);

            leftProps.MinVelocity = new Vec3f(
                velocity.X,
                velocity.Y,
                velocity.Z
            )
                ;

            world.SpawnParticles(leftProps);
        }
    }

    private static SimpleParticleProperties CreateWingProps(IClientWorldAccessor world)
    {
        var properties = BaseProperties.Clone(world);

        // An alpha of 50 makes the wings faint and see-through next to the opaque body parts.
        properties.Color = ColorUtil.ToRgba(
            alpha: 50,
            red: 255,
            green: 255,
            blue: 100
        );

        properties.ParticleModel = EnumParticleModel.Quad;

        properties.MinSize = WingSize;
        properties.MaxSize = WingSize;

        return properties;
    }

    // Builds a black flat-square particle used for both eyes and both antennae segments.
    // ParticleModel is Quad, so the particle is a flat square.
    // MinSize and MaxSize both derive from the part's size field.
    // For antennae the caller overrides MinSize/MaxSize afterwards to use AntennaSize.
    private static SimpleParticleProperties CreateEyeProps(IClientWorldAccessor world)
    {
        var properties = BaseProperties.Clone(world);

        properties.Color = ColorUtil.ToRgba(
            alpha: 255,
            red: 51,
            green: 51,
            blue: 51
        );

        properties.ParticleModel = EnumParticleModel.Quad;

        properties.MinSize = EyeSize;
        properties.MaxSize = EyeSize;

        return properties;
    }
}
