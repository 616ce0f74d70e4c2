// The stand-in host (not the game): the calendar, moved on by the host as game time passes.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.Host
{
    public partial class HostCalendar : IGameCalendar
    {
        /// <summary>Game hours that pass in one real millisecond: a game day lasts 48 real minutes.</summary>
        public const double HoursPerRealMillisecond = 24.0 / (48 * 60 * 1000);

        /// <summary>Settable: the host moves time on with the game, or jumps to a given hour.</summary>
        public double TotalHours { get; set; }
        public int DaysPerMonth { get; set; } = 9;
        public float HoursPerDay => 24;
        public int DaysPerYear => DaysPerMonth * 12;
        public double TotalDays => TotalHours / HoursPerDay;
        public float HourOfDay => (float)(TotalHours % HoursPerDay);
        public int Year => (int)(TotalDays / DaysPerYear);
        public int DayOfYear => (int)(TotalDays % DaysPerYear);
        /// <summary>1 to 12.</summary>
        public int Month => DayOfYear / DaysPerMonth + 1;

        /// <summary>Northern seasons by month: March to May spring, June to August summer, September to November fall.</summary>
        public EnumSeason GetSeason(BlockPos pos) => Month switch
        {
            >= 3 and <= 5 => EnumSeason.Spring,
            >= 6 and <= 8 => EnumSeason.Summer,
            >= 9 and <= 11 => EnumSeason.Fall,
            _ => EnumSeason.Winter,
        };

        /// <summary>The sun rises at 6:00 in the east, stands highest at 12:00 and sets at 18:00 in the west.</summary>
        public Vec3f GetSunPosition(Vec3d pos, double totalDays)
        {
            double angle = ((totalDays * HoursPerDay % HoursPerDay) - 6) / 12 * Math.PI;
            return new Vec3f((float)Math.Cos(angle), (float)Math.Sin(angle), 0);
        }
    }
}
