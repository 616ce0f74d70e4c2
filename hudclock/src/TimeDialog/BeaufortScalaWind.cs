/*
 * Turns a wind speed into a Beaufort level string from "0" to "12" by testing thresholds from the
 * highest down, so the first one met wins.
 */
namespace hudclock.src.TimeDialog;

public class BeaufortScalaWind
{
  
  public static string getWindValue(double windSpeed)
  {
    if (windSpeed >= 1.18) return "12";
    else if (windSpeed >= 1.02) return "11";
    else if (windSpeed >= 0.88) return "10";
    else if (windSpeed >= 0.75) return "9";
    else if (windSpeed >= 0.62) return "8";
    else if (windSpeed >= 0.51) return "7";
    else if (windSpeed >= 0.4) return "6";
    else if (windSpeed >= 0.3) return "5";
    else if (windSpeed >= 0.2) return "4";
    else if (windSpeed >= 0.12) return "3";
    else if (windSpeed >= 0.06) return "2";
    else if (windSpeed >= 0.02) return "1";
    
    // Values below 0.02, negatives and NaN all fall through to "0".
    return "0";
  }
}
