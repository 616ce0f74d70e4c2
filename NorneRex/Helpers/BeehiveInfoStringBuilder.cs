/*
 * Builds the hive's info text, appending localized lines in a fixed order to the caller's
 * StringBuilder. The configured verbosity picks what is shown: 0 adds nothing, 1 gives word-only
 * categories, 2 adds numbers, 3 swaps some summaries for detailed frame, feed and production
 * lines, and 4 adds scouting progress and particle diagnostics. Values come from the supplied
 * BeehiveStats and the hive block entity. Each Append helper decides its own text from the
 * verbosity passed down.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NorneRex.BlockEntities;
using Vintagestory.API.Config;

namespace NorneRex.Helpers;

public static class BeehiveInfoStringBuilder
{
    public static void BuildBeehiveInfo(StringBuilder builder, BeehiveStats stats, BlockEntityReusableBeehive beehive)
    {
        int verbosity = Config.Instance.InformationVerbosity;
        if (verbosity == 0)
        {
            return;
        }

        // Scouting progress is appended before the population check, so it still shows at level 4
        // for a hive with too few bees.
        if (verbosity >= 4)
        {
            AppendScoutingProgress(builder, beehive);
        }

        // Below 500 bees only the yellow no-bees line is added, and every later section is
        // skipped.
        if (beehive.BeePopulation < 500)
        {
            builder.AppendLine($"<font color=\"#ffff00\">{Lang.Get("nornerex:beehive-info-no-bees")}</font>");
            return;
        }

        AppendPopulationInfo(builder, stats, beehive, verbosity);

        // Every level that reaches this point is at least 1, so flower info appears at all nonzero
        // levels.
        if (verbosity >= 1)
        {
            AppendFlowerInfo(builder, stats, beehive, verbosity);
        }

        if (verbosity >= 3)
        {
            AppendFrameInfo(builder, stats);
        }

        AppendHoneyProgress(builder, stats, beehive, verbosity);

        if (verbosity >= 3)
        {
            AppendFeedInfo(builder, beehive, stats);
        }

        AppendFrameStatusMessages(builder, stats, beehive, verbosity);

        AppendPopulationChange(builder, stats, verbosity);

        AppendTemperatureInfo(builder, stats, verbosity);

        if (verbosity >= 3)
        {
            AppendHoneyProduction(builder, stats);
        }

        // Diagnostics
        if (verbosity >= 4)
        {
            builder.AppendLine($"Active bee particles: {beehive.ActiveBeeParticleGroupsCount}");
            builder.AppendLine($"Time since last spawn + cooldown: {beehive.TimeSinceLastSpawn:F1}");
        }
    }

    private static void AppendScoutingProgress(StringBuilder builder, BlockEntityReusableBeehive beehive)
    {
        var label = Lang.Get("nornerex:beehiveScoutingProgress");
        var scout = beehive.GetScanningProgress();
        var rescout = beehive.GetRescanningProgress();
        builder.AppendLine($"{label}: {scout * 100:F1}% (+ {rescout * 100:F1}%)");
    }

    private static void AppendPopulationInfo(StringBuilder builder, BeehiveStats stats,
        BlockEntityReusableBeehive beehive, int verbosity)
    {
        var config = Config.Instance;

        if (verbosity == 1)
        {
            // The population share is sorted into bands: at or below 0 is none, up to 0.25 is low,
            // up to 0.6 is medium, up to 0.8 is high, and anything above is very high. For
            // example, a share of 0.3 reads as medium.
            double percentage = beehive.BeePopulation / config.MaxBeePopulation;
            string langCode;
            if (percentage <= 0) langCode = "nornerex:beehive-info-population-none";
            else if (percentage <= 0.25) langCode = "nornerex:beehive-info-population-low";
            else if (percentage <= 0.6) langCode = "nornerex:beehive-info-population-medium";
            else if (percentage <= 0.8) langCode = "nornerex:beehive-info-population-high";
            else langCode = "nornerex:beehive-info-population-veryhigh";
            builder.AppendLine(Lang.Get(langCode));
        }
        else if (verbosity == 2)
        {
            // Level 2 and levels 3 and up fill the same three values into different localized
            // templates.
            builder.AppendLine(FormatLang("nornerex:beehive-info-population-v2", new Dictionary<string, string>
            {
                ["beePopulation"] = $"{beehive.BeePopulation:N0}",
                ["maxBeePopulation"] = $"{config.MaxBeePopulation:N0}",
                ["beeProductionMultiplier"] = $"{stats.BeeProductionMultiplier:F1}"
            }));
        }
        else
        {
            builder.AppendLine(FormatLang("nornerex:beehive-info-population", new Dictionary<string, string>
            {
                ["beePopulation"] = $"{beehive.BeePopulation:N0}",
                ["maxBeePopulation"] = $"{config.MaxBeePopulation:N0}",
                ["beeProductionMultiplier"] = $"{stats.BeeProductionMultiplier:F1}"
            }));
        }
    }

    private static void AppendFlowerInfo(StringBuilder builder, BeehiveStats stats,
        BlockEntityReusableBeehive beehive, int verbosity)
    {
        double effectiveFlowers = stats.Components.EffectiveFlowers;
        if (verbosity < 3)
        {
            // The scanning suffix is added only while the hive has not been fully scanned and scan
            // progress is still under 1, which marks the flower and crop counts as provisional.
            var scanSuffix = !beehive.WasFullyScanned && beehive.GetScanningProgress() < 1.0f
                ? " " + Lang.Get("nornerex:beehive-info-flowers-scanning-suffix")
                : string.Empty;
            builder.AppendLine(FormatLang("nornerex:beehive-info-flowers-simple", new Dictionary<string, string>
            {
                ["flowersAround"] = $"{beehive.FlowersAround}",
                ["cropsAround"] = $"{beehive.CropsAround}"
            }) + scanSuffix);
        }
        else
        {
            // Levels 3 and up also show effective flowers and the flower multiplier, each to one
            // decimal.
            builder.AppendLine(FormatLang("nornerex:beehive-info-flowers", new Dictionary<string, string>
            {
                ["flowersAround"] = $"{beehive.FlowersAround}",
                ["cropsAround"] = $"{beehive.CropsAround}",
                ["effectiveFlowers"] = $"{effectiveFlowers:F1}",
                ["flowerProductionMultiplier"] = $"{stats.FlowerProductionMultiplier:F1}"
            }));
        }
    }

    private static void AppendFrameInfo(StringBuilder builder, BeehiveStats stats)
    {
        var config = Config.Instance;
        int filledFrames = stats.Components.FilledFramesCount;
        int emptyFrames = stats.Components.EmptyFrames;
        int totalFrames = stats.Components.TotalFrames;

        // One of four lines is chosen: mixed when both filled and empty frames exist, filled-only,
        // empty-only, or a plain total when neither count is positive. The bonus is filled frames
        // times the configured per-frame growth bonus, so 2 frames at 150 print "300".
        if (filledFrames > 0 && emptyFrames > 0)
        {
            builder.AppendLine(FormatLang(
                "nornerex:beehive-info-frames-mixed",
                new Dictionary<string, string>
                {
                    ["filledFrames"] = $"{filledFrames}",
                    ["filledFrameBonus"] = $"{filledFrames * config.BonusGrowthPerFilledFrame:N0}",
                    ["emptyFrames"] = $"{emptyFrames}"
                }));
        }
        else if (filledFrames > 0)
        {
            builder.AppendLine(FormatLang(
                "nornerex:beehive-info-frames-filled",
                new Dictionary<string, string>
                {
                    ["filledFrames"] = $"{filledFrames}",
                    ["filledFrameBonus"] = $"{filledFrames * config.BonusGrowthPerFilledFrame:N0}"
                }));
        }
        else if (emptyFrames > 0)
        {
            builder.AppendLine(FormatLang(
                "nornerex:beehive-info-frames-empty",
                new Dictionary<string, string>
                {
                    ["emptyFrames"] = $"{emptyFrames}"
                }));
        }
        else
        {
            builder.AppendLine(FormatLang(
                "nornerex:beehive-info-frames-total",
                new Dictionary<string, string>
                {
                    ["totalFrames"] = $"{totalFrames}"
                }));
        }
    }

    private static void AppendHoneyProgress(StringBuilder builder, BeehiveStats stats,
        BlockEntityReusableBeehive beehive, int verbosity)
    {
        // The checks below treat a slot index of 0 or more as an empty frame that can still be
        // filled, and a negative index as none.
        int emptyFrameSlot = beehive.GetFirstEmptyFrameSlot();
        int totalFrames = stats.Components.TotalFrames;

        if (verbosity == 1)
        {
            if (emptyFrameSlot >= 0)
            {
                // This display is effectively integer-day based, so rounding up is intentional.
                if (stats.FramesPerDay <= 0)
                {
                    builder.AppendLine(Lang.Get("nornerex:beehive-info-progress-v1-noproduction"));
                }
                else
                {
                    // With HoneyProgress at 0.4 and FramesPerDay at 0.25, this gives 2.4 days,
                    // which prints as 3. Anything under one day uses the less-than-a-day line.
                    var days = (1 - beehive.HoneyProgress) / stats.FramesPerDay;
                    if (days < 1)
                    {
                        builder.AppendLine(Lang.Get("nornerex:beehive-info-progress-v1-lessthanday"));
                    }
                    else
                    {
                        builder.AppendLine(FormatLang(
                            "nornerex:beehive-info-progress-v1-days",
                            new Dictionary<string, string>
                            {
                                ["days"] = $"{Math.Ceiling(days):F0}"
                            }));
                    }
                }
            }
            else if (totalFrames == 0)
            {
                builder.AppendLine(Lang.Get("nornerex:beehive-info-no-frames"));
            }
        }
        else if (emptyFrameSlot >= 0)
        {
            if (stats.FramesPerDay > 0)
            {
                // Levels 2 and up show the fill percentage and the days to fill to one decimal, so
                // the example above prints 40.0 and 2.4.
                builder.AppendLine(FormatLang(
                    "nornerex:beehive-info-progress-filling",
                    new Dictionary<string, string>
                    {
                        ["honeyProgress"] = $"{beehive.HoneyProgress * 100:F1}",
                        ["daysToFill"] = $"{(1 - beehive.HoneyProgress) / stats.FramesPerDay:F1}",
                    }));
            }
            else
            {
                builder.AppendLine(FormatLang(
                    "nornerex:beehive-info-progress-noproduction",
                    new Dictionary<string, string>
                    {
                        ["honeyProgress"] = $"{beehive.HoneyProgress * 100:F1}",
                    }));
            }
        }
        else
        {
            // At levels 3 and up nothing is added when no frame is empty, because the frame
            // section already reports the counts.
            if (totalFrames > 0 && verbosity < 3)
            {
                builder.AppendLine(Lang.Get("nornerex:beehive-info-all-filled"));
            }
            else if (totalFrames == 0 && verbosity < 3)
            {
                builder.AppendLine(Lang.Get("nornerex:beehive-info-no-frames"));
            }
        }
    }

    private static void AppendTemperatureInfo(StringBuilder builder, BeehiveStats stats, int verbosity)
    {
        float rawTemp = stats.Components.Temperature;
        double tempMultiplier = stats.Components.TemperatureMultiplier;
        var config = Config.Instance;

        // Levels 1 and 2 mention temperature only when it limits the hive. At or below the minimum
        // growth temperature they show overwintering, below the maximum they show cold, and
        // otherwise nothing. Levels 3 and up always print the raw temperature and its multiplier.
        if (verbosity >= 1 && verbosity < 3)
        {
            if (rawTemp <= config.MinTemperatureGrowth)
            {
                builder.AppendLine(Lang.Get("nornerex:beehive-info-temperature-overwintering"));
            }
            else if (rawTemp < config.MaxTemperatureGrowth)
            {
                builder.AppendLine(Lang.Get("nornerex:beehive-info-temperature-cold"));
            }
        }
        else
        {
            builder.AppendLine(FormatLang(
                "nornerex:beehive-info-temperature",
                new Dictionary<string, string>
                {
                    ["temperature"] = $"{rawTemp:F1}",
                    ["multiplier"] = $"{tempMultiplier:F2}"
                }));
        }

        // The greenhouse bonus line depends only on the two flags, so it can appear at any level.
        if (stats.Components.IsGreenhouse && config.GreenhouseAffectsBeehive)
        {
            builder.AppendLine(Lang.Get("game:greenhousetempbonus"));
        }
    }

    private static void AppendFrameStatusMessages(StringBuilder builder, BeehiveStats stats,
        BlockEntityReusableBeehive beehive, int verbosity)
    {
        // These plain-language frame hints are for levels 1 and 2 only, because higher levels show
        // frame numbers instead.
        if (verbosity >= 3)
        {
            return;
        }

        var config = Config.Instance;
        double populationShare = beehive.BeePopulation / config.MaxBeePopulation;
        int filledFrames = stats.Components.FilledFramesCount;
        int emptyFrames = stats.Components.EmptyFrames;

        // The boosting hint needs filled frames and a population share above 0 and at most
        // BOOST_MAX_POPULATION_SHARE. The sacrificing hint uses empty frames and
        // SACRIFICE_MAX_POPULATION_SHARE in the same way, so both lines can appear together.
        if (filledFrames > 0 && populationShare > 0 && populationShare <= BeehiveStats.BOOST_MAX_POPULATION_SHARE)
        {
            builder.AppendLine(Lang.Get("nornerex:beehive-info-frames-boosting"));
        }

        if (emptyFrames > 0 && populationShare > 0 && populationShare <= BeehiveStats.SACRIFICE_MAX_POPULATION_SHARE)
        {
            builder.AppendLine(Lang.Get("nornerex:beehive-info-frames-sacrificing"));
        }
    }

    private static void AppendPopulationChange(StringBuilder builder, BeehiveStats stats, int verbosity)
    {
        if (verbosity == 1)
        {
            int netChange = stats.DailyNetPopulationChange;
            string langCode;
            // The bands are: negative is decreasing, 0 to 100 is stagnant, 101 to 300 is slow
            // growth, and above 300 is growing. A daily change of 250 therefore reads as slow
            // growth.
            if (netChange < 0) langCode = "nornerex:beehive-info-population-status-decreasing";
            else if (netChange <= 100) langCode = "nornerex:beehive-info-population-status-stagnant";
            else if (netChange <= 300) langCode = "nornerex:beehive-info-population-status-slowgrowth";
            else langCode = "nornerex:beehive-info-population-status-growing";
            builder.AppendLine(Lang.Get(langCode));
        }
        else
        {
            // A plus sign is added for zero and positive changes. Negative values get their minus
            // from the N0 format, giving "+0" or "-120".
            string changeSign = stats.DailyNetPopulationChange >= 0 ? "+" : "";
            builder.AppendLine(FormatLang("nornerex:beehive-info-population-change", new Dictionary<string, string>
            {
                ["changeSign"] = changeSign,
                ["netChange"] = $"{stats.DailyNetPopulationChange:N0}",
                ["dailyGrowth"] = $"{stats.Components.DailyGrowth:N0}",
                ["dailyDeaths"] = $"{stats.Components.DailyDeaths:N0}"
            }));
        }
    }

    private static void AppendHoneyProduction(StringBuilder builder, BeehiveStats stats)
    {
        // Days per frame is the reciprocal of the rate, so 0.25 frames per day prints as 4.0. A
        // zero rate falls to the simple line, which has no reciprocal.
        if (stats.FramesPerDay > 0)
        {
            builder.AppendLine(FormatLang(
                "nornerex:beehive-info-honey-production",
                new Dictionary<string, string>
                {
                    ["framesPerDay"] = $"{stats.FramesPerDay:F2}",
                    ["daysPerFrame"] = $"{1 / stats.FramesPerDay:F1}"
                }));
        }
        else
        {
            builder.AppendLine(FormatLang(
                "nornerex:beehive-info-honey-production-simple",
                new Dictionary<string, string>
                {
                    ["framesPerDay"] = $"{stats.FramesPerDay:F2}"
                }));
        }
    }

    private static void AppendFeedInfo(
        StringBuilder builder,
        BlockEntityReusableBeehive beehive,
        BeehiveStats stats)
    {
        // Nothing is printed when the hive reports no current feed status.
        if (!beehive.TryGetCurrentFeedStatus(out double currentFeedRemaining))
        {
            return;
        }

        // Consuming 0.5 per day gives 2.0 days per frame. Zero consumption is shown as 0.0 rather
        // than divided.
        double currentDaysPerFrame = stats.FeedConsumedPerDay > 0
            ? 1.0 / stats.FeedConsumedPerDay
            : 0;
        builder.AppendLine(FormatLang(
            "nornerex:beehive-info-feed-current",
            new Dictionary<string, string>
            {
                ["feedRemainingPercent"] = $"{currentFeedRemaining * 100:F0}",
                ["daysPerFrame"] = $"{currentDaysPerFrame:F1}"
            }));
    }

    /// <summary>
    /// Placeholders of the form &gt;&gt;&gt;key&lt;&lt;&lt; in the localized string are replaced
    /// with the supplied values one at a time.
    /// </summary>
    private static string FormatLang(string langKey, Dictionary<string, string> values)
    {
        var formatted = Lang.Get(langKey);
        foreach (var kvp in values)
        {
            formatted = formatted.Replace($">>>{kvp.Key}<<<", kvp.Value);
        }
        return formatted;
    }
}
