using ProtoBuf;

namespace NorneRex;

/// <summary>
/// Each ProtoMember number identifies its field in serialized data. Renumbering or reusing one
/// breaks reading configs written with the old numbering, so keep the numbers unique and add new
/// ones after 35.
/// </summary>
[ProtoContract]
public class Config
{
    // Beehive radius in blocks at which plants are considered 100% boosted
    [ProtoMember(1)] public int BeehiveRadius { get; set; } = 35;

    // Package GrowthSpeedBonus / 100 = actual gameplay % increase
    [ProtoMember(2)] public float GrowthSpeedBonus { get; set; } = 0.2f;

    // Max population allowed per hive
    [ProtoMember(3)] public int MaxBeePopulation { get; set; } = 50000;

    // Starting population for a new hive
    [ProtoMember(4)] public int InitialBeePopulation { get; set; } = 5000;

    // Minimum deaths per day, scaled from base on a curve based on population
    [ProtoMember(5)] public int BaseDeathsPerDay { get; set; } = 100;

    // Minimum number of flowers needed to sustain the hive
    [ProtoMember(6)] public int FlowerThreshold { get; set; } = 10;

    // How many bees to remove per day for each missing flower
    [ProtoMember(7)] public int DeathPerMissingFlower { get; set; } = 100;

    // Target time in days for population to double, determines reproduction rate
    [ProtoMember(8)] public float DoublingTimeDays { get; set; } = 9f;

    // How many extra positions each filled comb/frame adds
    [ProtoMember(9)] public int BonusGrowthPerFilledFrame { get; set; } = 100;

    // Reference values for balance - these are what the formula assumes as normal,
    // and balanced hives will naturally grow to/stay at these numbers
    [ProtoMember(10)] public float ReferenceFlowers { get; set; } = 10;
    /// <summary>
    /// With the defaults, the balance point of 10 flowers equals FlowerThreshold, and 25000 bees is
    /// half of MaxBeePopulation's 50000.
    /// </summary>
    [ProtoMember(11)] public float ReferenceBees { get; set; } = 25000;

    // Max number of Flowers in the hive's radius that will produce honey,
    // the rest will produce beeswax instead
    [ProtoMember(12)] public int MaxFlowersForHoneyProduction { get; set; } = 25;

    [ProtoMember(13)] public float RainfallSpawnStopThreshold { get; set; } = 0.1f;

    [ProtoMember(14)] public float MaxRainfallCooldownPenalty { get; set; } = 60;

    // Min temperature to get any growth bonus at all
    [ProtoMember(15)] public float MinTemperatureGrowth { get; set; }

    // Gets used together with MinTemperatureGrowth to calculate growth bonus based on temperature
    [ProtoMember(16)] public float MaxTemperatureGrowth { get; set; } = 10;

    [ProtoMember(17)] public float MinTemperatureParticleSpawn { get; set; } = 8;
    /// <summary>
    /// The defaults span a band of 10, from 8 up to 18. That is the same width as the default
    /// growth range, which runs from 0 to 10.
    /// </summary>
    [ProtoMember(18)] public float MaxTemperatureParticleSpawn { get; set; } = 18;

    // Chance above param 1 to spawn bees even in optimal conditions, lower = more active bees
    [ProtoMember(19)] public float OptimalTemperatureSpawnChance { get; set; } = .75f;

    // This is the overall frequency at which groups of bees tend to spawn
    [ProtoMember(20)] public float BaseWindFrequency { get; set; } = 0.1f;

    // This is added to overall wind speed, scaled by time of day.
    // Total wind multiplier will be 0.1 at midnight, 0.4 at midday (times other factors)
    [ProtoMember(21)] public float WindFrequencyMultiplier { get; set; } = 4;

    // Wind noise strength represents the "stutter steps" in bee flight paths - visual only, but interesting visuals!
    // Looks like zero wind at a BaseWindNoiseStrength of 0, and strong wind at a MaxWindNoiseStrength of 1. 
    [ProtoMember(22)] public float BaseWindNoiseStrength { get; set; } = .2f;
    [ProtoMember(23)] public float MaxWindNoiseStrength { get; set; } = 1;

    // If the sun is lower than this during the day, bees are very slow to leave their hives
    [ProtoMember(24)] public float SunAltitudeMinDegrees { get; set; } = -5;

    // Once the sun is above SunAltitudeMinDegrees, bees slowly start to leave their hives as the sun rises.
    // This value tells us when the sun will be fully above the beehive. Eg, -5 + 10 = 5deg max delay 
    [ProtoMember(25)] public float SunAltitudeRangeDegrees { get; set; } = 10;

    // The maximum cooldown penalty in seconds if the sun is very low in the sky.
    // Setting this and the above two to stricter values will make emergence activity far more synced up 
    [ProtoMember(26)] public float MaxSunAltitudeCooldownPenalty { get; set; } = 30;

    [ProtoMember(27)] public int MaxGlobalBeeParticleGroups { get; set; } = 200;

    // How many bees are represented by each individual generated particle system
    [ProtoMember(28)] public int BeesPerParticle { get; set; } = 1000;

    // Verbosity of information returned by the hive block's HUD text
    // 0 - nothing, 1 - current status, 2 - status & honey production, 3 - status & honey production & debug info
    [ProtoMember(29)] public int InformationVerbosity { get; set; } = 1;
    
    // Toggles whether a client wants to receive particle spawn packets. Will block even if a beehive is within render range
    // Clientside, stored on client, despite same property existing serverside on server
    [ProtoMember(30)] public bool ReceiveParticles { get; set; } = true;

    // If plants are closer to the beehive than this number, the bee growth bonus is applied in full. 
    // If they're further, the bonus fades. If they're closer than 1/3 the beehive radius, the bonus fades as well
    [ProtoMember(31)] public int PlantsFullBoostDistanceToHive { get; set; } = 20;


    // The lowest number of bees allowed to boost plants at all
    [ProtoMember(32)] public int MinBeesForPlantBoost { get; set; } = 1000;
    
    [ProtoMember(33)] public float BeehiveAmbientVolume { get; set; } = 0.5f;
    
    /// <summary>
    /// This has no initializer, so it defaults to 0.
    /// </summary>
    [ProtoMember(34)] public int BeehiveAlwaysSpawnNumberOfBees { get; set; }
    
    [ProtoMember(35)] public bool GreenhouseAffectsBeehive { get; set; } = true;
    
    /// <summary>
    /// This has no ProtoMember attribute, so protobuf-net leaves it out of serialization. A
    /// deserialized Config keeps its initial false value here.
    /// </summary>
    public bool EyesAndAntennaeEnabled { get; set; } = false;

    // static Instance is done this way since it gets assigned on client session join, and is needed serverside
    public static Config Instance { get; internal set; } = new Config();
}
