/*
 * Adds a feed-remaining line to the held-item tooltip of a feed-filled beehive frame.
 * GetFeedRemaining reads a 0-to-1 fraction from the stack's attributes and treats a missing value
 * as full. FormatLang then fills the percentage into the localized text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace NorneRex.Blocks;

public class BlockBeehiveFrame : Block
{
    private const string feed_remaining_attribute = "feedRemaining";
    private const double feed_full_amount = 1.0;

    public override void GetHeldItemInfo(
        ItemSlot inSlot,
        StringBuilder dsc,
        IWorldAccessor world,
        bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

        ItemStack? itemStack = inSlot.Itemstack;
        // The exact path comparison also catches an empty slot, because a null anywhere in the
        // chain gives null, which is unequal to the string, so the method returns.
        if (itemStack?.Block?.Code?.Path != "beehiveframe-filled-feed")
        {
            return;
        }

        // A stored 0.374 becomes 37.4, and the F0 format later prints it as "37".
        double feedPercent = Math.Clamp(GetFeedRemaining(itemStack) * 100.0, 0.0, 100.0);
        // A full frame (1.0, so 100) gets no extra line, so the percentage appears only once some
        // feed is used.
        if (feedPercent >= feed_full_amount * 100.0)
        {
            return;
        }

        dsc.AppendLine(FormatLang(
            "nornerex:beehiveframe-feed-percent",
            new Dictionary<string, string>
            {
                ["percent"] = $"{feedPercent:F0}"
            }));
    }

    private static double GetFeedRemaining(ItemStack stack)
    {
        if (stack.Attributes == null)
        {
            return feed_full_amount;
        }
        if (!stack.Attributes.HasAttribute(feed_remaining_attribute))
        {
            return feed_full_amount;
        }
        // Stored values are kept within 0 to 1, so 1.3 reads as 1.0 and -0.2 reads as 0.
        return Math.Clamp(stack.Attributes.GetDouble(feed_remaining_attribute, 0), 0.0, feed_full_amount);
    }

    private static string FormatLang(string langKey, Dictionary<string, string> values)
    {
        var formatted = Lang.Get(langKey);
        foreach (var kvp in values)
        {
            // Placeholders have the form >>>key<<<, and a key the localized text does not contain
            // leaves it unchanged.
            formatted = formatted.Replace($">>>{kvp.Key}<<<", kvp.Value);
        }
        return formatted;
    }
}
