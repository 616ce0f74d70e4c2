/*
 * Holds the mod's tunable settings as a protobuf contract, so the server can send them to clients
 * over the network. The static Instance is the single copy that RoamingBeesModSystem loads from
 * file, replaces and broadcasts.
 */
using ProtoBuf;

namespace RoamingBees;

[ProtoContract]
public class Config
{
    /// <summary>
    /// The ProtoMember numbers identify each value on the wire, not the declaration order. They
    /// must stay unique and unchanged for server and client to agree.
    /// </summary>
    [ProtoMember(16)] public bool ReceiveParticles { get; set; } = true;

    [ProtoMember(17)] public bool EnableOnVanillaSkeps { get; set; } = true;

    [ProtoMember(18)] public int RoamingBeesPerVanillaSkep { get; set; } = 15;

    /// <summary>
    /// Has no initializer, so it is 0 unless a loaded file or packet sets it.
    /// </summary>
    [ProtoMember(1)] public int BeeRoamingRadius { get; set; }
    [ProtoMember(2)] public float RainfallSpawnStopThreshold { get; set; } = 0.1f;
    [ProtoMember(3)] public float MaxRainfallCooldownPenalty { get; set; } = 60.0f;
    [ProtoMember(4)] public bool GreenhouseAffectsBeehive { get; set; } = true;
    [ProtoMember(5)] public float MinTemperatureParticleSpawn { get; set; } = 8.0f;
    [ProtoMember(6)] public float MaxTemperatureParticleSpawn { get; set; } = 18.0f;
    [ProtoMember(7)] public float OptimalTemperatureSpawnChance { get; set; } = 0.75f;

    [ProtoMember(8)] public float BaseWindFrequency { get; set; } = 0.1f;
    [ProtoMember(9)] public float WindFrequencyMultiplier { get; set; } = 4.0f;
    [ProtoMember(10)] public float BaseWindNoiseStrength { get; set; } = 0.2f;
    [ProtoMember(11)] public float MaxWindNoiseStrength { get; set; } = 1.0f;
    [ProtoMember(12)] public float SunAltitudeMinDegrees { get; set; } = -5.0f;
    [ProtoMember(13)] public float SunAltitudeRangeDegrees { get; set; } = 10.0f;
    [ProtoMember(14)] public float MaxSunAltitudeCooldownPenalty { get; set; } = 30.0f;
    [ProtoMember(15)] public int MaxGlobalRoamingBees { get; set; } = 200;

    /// <summary>
    /// Has no ProtoMember tag, so it is never part of the packet sent to clients.
    /// </summary>
    public bool EyesAndAntennaeEnabled { get; set; }
    /// <summary>
    /// Is replaced as a whole when config loads or arrives, so any reference kept to an older
    /// object keeps the older values.
    /// </summary>
    public static Config Instance { get; internal set; } = new();
}
