using System;
using NorneRex.BlockEntities;
using Vintagestory.API.Common;

namespace NorneRex.Helpers;

/// <summary>
/// The hive model: how the colony grows and dies, how fast it fills frames and eats feed,
/// from its population, the flowers and crops around it, its frames and its temperature.
/// The beehive entity advances its state with these numbers and the info text shows them.
/// </summary>
public class BeehiveStats
{
    // A crop in range counts as this many flowers
    public const double CROP_FLOWER_EQUIVALENT = 0.5;

    // Frames filled per day by ReferenceBees bees with ReferenceFlowers flowers at full temperature
    public const double BASE_FRAMES_PER_DAY = 0.5;

    // Feed eaten per day (a full feed frame is 1.0) for each flower missing under FlowerThreshold
    public const double FEED_PER_MISSING_FLOWER_PER_DAY = 0.01;

    // Natural deaths grow with the population: BaseDeathsPerDay * (1 + (bees / ReferenceBees)^exponent)
    public const double DEATH_CURVE_EXPONENT = 2;

    // Warmth a greenhouse adds to the hive's temperature (°C) when GreenhouseAffectsBeehive
    public const float GREENHOUSE_TEMPERATURE_BONUS = 5f;

    // Filled frames boost growth while the population is at or under this share of MaxBeePopulation
    public const double BOOST_MAX_POPULATION_SHARE = 0.8;

    // Empty frames cost growth while the population is at or under this share of MaxBeePopulation
    public const double SACRIFICE_MAX_POPULATION_SHARE = 0.6;

    // Share of the daily growth that each empty frame being filled costs
    public const double GROWTH_SACRIFICED_PER_EMPTY_FRAME = 0.05;

    /// <summary>
    /// The intermediate values Create computes, kept together so the info text can show how the
    /// daily figures were reached.
    /// </summary>
    public class StatComponents
    {
        public double EffectiveFlowers { get; init; }
        public int FilledFramesCount { get; init; }
        public int EmptyFrames { get; init; }
        public int TotalFrames { get; init; }
        public float Temperature { get; init; }
        public double TemperatureMultiplier { get; init; }
        public bool IsGreenhouse { get; init; }
        public double DailyGrowth { get; init; }
        public double DailyDeaths { get; init; }
    }

    /// <summary>
    /// Rounded from DailyGrowth - DailyDeaths with the default midpoint-to-even rounding, so a net
    /// change of 0.4 or 0.5 shows as 0 and 1.5 shows as 2.
    /// </summary>
    public int DailyNetPopulationChange { get; private init; }
    public double FramesPerDay { get; private init; }
    public double FeedConsumedPerDay { get; private init; }
    public double BeeProductionMultiplier { get; private init; }
    public double FlowerProductionMultiplier { get; private init; }
    public StatComponents Components { get; private init; }

    public static BeehiveStats Create(BlockEntityReusableBeehive beehive, bool isInGreenhouse, double? totalDaysDate = null)
    {
        var config = Config.Instance;
        // A negative stored population is treated as an empty hive.
        double bees = Math.Max(0, beehive.BeePopulation);

        // Example: 6 flowers and 4 crops give 6 + 4 * 0.5 = 8 effective flowers.
        double effectiveFlowers = (beehive.FlowersAround ?? 0) + (beehive.CropsAround ?? 0) * CROP_FLOWER_EQUIVALENT;
        int filledFrames = beehive.CountFilledFrames();
        int emptyFrames = beehive.CountEmptyFrames();
        int totalFrames = beehive.CountTotalFrames();

        bool greenhouseWarms = isInGreenhouse && config.GreenhouseAffectsBeehive;
        float temperature = GetTemperature(beehive, totalDaysDate) + (greenhouseWarms ? GREENHOUSE_TEMPERATURE_BONUS : 0f);
        double temperatureMultiplier = GetTemperatureMultiplier(temperature, config);

        // Feed frames stand in for the flowers missing under the threshold while they last
        double missingFlowers = Math.Max(0, config.FlowerThreshold - effectiveFlowers);
        // Feed counts only while some remains. With FlowerThreshold 10 and 8 effective flowers, 2
        // are missing; with feed the hive is supported as if it had 10 and nothing goes uncovered.
        bool hasFeed = beehive.TryGetCurrentFeedStatus(out double feedRemaining) && feedRemaining > 0;
        double supportedFlowers = hasFeed ? effectiveFlowers + missingFlowers : effectiveFlowers;
        double uncoveredFlowers = hasFeed ? 0 : missingFlowers;

        // Growth: logistic toward the population the flowers support, replacing natural deaths
        double capacity = Math.Min(config.MaxBeePopulation, config.ReferenceBees * supportedFlowers / config.ReferenceFlowers);
        // Capacity example: ReferenceBees 1000, ReferenceFlowers 10 and 5 supported flowers give
        // 500 bees, unless MaxBeePopulation is lower. ln 2 / DoublingTimeDays makes unchecked
        // growth double in DoublingTimeDays; 7 days gives about 0.099 per day.
        double growthRate = Math.Log(2) / config.DoublingTimeDays;
        // At ReferenceBees bees this is twice BaseDeathsPerDay, and at twice ReferenceBees it is
        // five times.
        double naturalDeaths = bees <= 0 ? 0 : config.BaseDeathsPerDay * (1 + Math.Pow(bees / config.ReferenceBees, DEATH_CURVE_EXPONENT));
        double growth = 0;
        if (bees > 0 && capacity > 0)
        {
            // Adding naturalDeaths back means the net change is the logistic term itself. The
            // Max(0) means a hive above capacity stops growing but only shrinks through deaths.
            growth = temperatureMultiplier * Math.Max(0, growthRate * bees * (1 - bees / capacity) + naturalDeaths);
        }
        // Filled frames help only while the population is at or under 80% of MaxBeePopulation.
        if (bees > 0 && filledFrames > 0 && bees <= BOOST_MAX_POPULATION_SHARE * config.MaxBeePopulation)
        {
            growth += temperatureMultiplier * filledFrames * config.BonusGrowthPerFilledFrame;
        }
        if (emptyFrames > 0 && bees <= SACRIFICE_MAX_POPULATION_SHARE * config.MaxBeePopulation)
        {
            // The factor never drops below 0. For example, 4 empty frames keep 80% of growth, and
            // 20 or more stop it.
            growth *= Math.Max(0, 1 - emptyFrames * GROWTH_SACRIFICED_PER_EMPTY_FRAME);
        }

        // Deaths have to be known before the cap below, which allows growth up to MaxBeePopulation
        // - bees + deaths. Starvation deaths apply only when there is no feed, since
        // uncoveredFlowers is then 0 otherwise.
        double deaths = naturalDeaths + (bees > 0 ? uncoveredFlowers * config.DeathPerMissingFlower : 0);
        // Never past MaxBeePopulation
        growth = Math.Min(growth, Math.Max(0, config.MaxBeePopulation - bees + deaths));

        // Honey: the bees and the flowers (up to MaxFlowersForHoneyProduction) against the reference values
        double beeMultiplier = bees / config.ReferenceBees;
        // Feed is not counted here: it keeps bees alive but makes no honey.
        double flowerMultiplier = Math.Min(effectiveFlowers, config.MaxFlowersForHoneyProduction) / config.ReferenceFlowers;
        // With no empty frame there is nothing left to fill, so production is 0.
        double framesPerDay = emptyFrames > 0
            ? BASE_FRAMES_PER_DAY * beeMultiplier * flowerMultiplier * temperatureMultiplier
            : 0;

        // Example: 2 missing flowers eat 0.02 of a feed frame per day, so a full frame lasts 50
        // days.
        double feedPerDay = hasFeed && bees > 0 ? missingFlowers * FEED_PER_MISSING_FLOWER_PER_DAY : 0;

        return new BeehiveStats
        {
            DailyNetPopulationChange = (int)Math.Round(growth - deaths),
            FramesPerDay = framesPerDay,
            FeedConsumedPerDay = feedPerDay,
            BeeProductionMultiplier = beeMultiplier,
            FlowerProductionMultiplier = flowerMultiplier,
            Components = new StatComponents
            {
                EffectiveFlowers = effectiveFlowers,
                FilledFramesCount = filledFrames,
                EmptyFrames = emptyFrames,
                TotalFrames = totalFrames,
                Temperature = temperature,
                TemperatureMultiplier = temperatureMultiplier,
                IsGreenhouse = isInGreenhouse,
                DailyGrowth = growth,
                DailyDeaths = deaths,
            }
        };
    }

    // 0 at or below MinTemperatureGrowth, 1 from MaxTemperatureGrowth up, linear between
    public static double GetTemperatureMultiplier(float temperature, Config config)
    {
        // Checking both bounds first means the division is never reached with a zero span when
        // MinTemperatureGrowth equals MaxTemperatureGrowth.
        if (temperature <= config.MinTemperatureGrowth) return 0;
        if (temperature >= config.MaxTemperatureGrowth) return 1;
        return (temperature - config.MinTemperatureGrowth) / (config.MaxTemperatureGrowth - config.MinTemperatureGrowth);
    }

    private static float GetTemperature(BlockEntityReusableBeehive beehive, double? totalDaysDate)
    {
        var accessor = beehive.Api?.World?.BlockAccessor;
        // Without a world accessor the temperature reads as 0.
        if (accessor == null) return 0f;
        // A supplied date reads only the temperature for that day; otherwise the current climate
        // values are used.
        var climate = totalDaysDate is double days
            ? accessor.GetClimateAt(beehive.Pos, EnumGetClimateMode.ForSuppliedDate_TemperatureOnly, days)
            : accessor.GetClimateAt(beehive.Pos, EnumGetClimateMode.NowValues);
        return climate?.Temperature ?? 0f;
    }
}
