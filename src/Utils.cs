using System.Globalization;
using UnityEngine;

/// <summary>
/// Small helpers shared by the menus and the race screens: colours, coins, screen sizes, times and
/// championship points.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Screen sizes offered in the options, smallest first; index 10 is the default.
    /// </summary>
    static readonly int[,] resolutions = new int[,]
    {
        { 800, 450 },
        { 1024, 576 },
        { 1152, 648 },
        { 1280, 720 },
        { 1280, 800 },
        { 1366, 768 },
        { 1440, 900 },
        { 1600, 900 },
        { 1680, 1050 },
        { 1760, 990 },
        { 1920, 1080 }
    };

    /// <summary>
    /// Points by finishing place: the winner gets 10, eighth gets 1, the rest none.
    /// </summary>
    static readonly int[] championshipPoints = new int[] { 10, 8, 6, 5, 4, 3, 2, 1 };

    public static Color ConvertColor(int r, int g, int b, int a = 255)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    /// <summary>
    /// Coins with thousands separated by commas, e.g. 50000 gives "50,000". No currency sign is
    /// added: the screens show their own.
    /// </summary>
    public static string GetCurrency(int value)
    {
        return value.ToString("N0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The index is clamped to the list, so a bad saved value still gives a size.
    /// </summary>
    public static Resolution GetResolution(int index)
    {
        index = Mathf.Clamp(index, 0, resolutions.GetLength(0) - 1);

        Resolution resolution = new Resolution();
        resolution.width = resolutions[index, 0];
        resolution.height = resolutions[index, 1];
        resolution.refreshRate = 60;
        return resolution;
    }

    public static int GetResolutionWidth()
    {
        return Screen.width;
    }

    public static int GetResolutionHeight()
    {
        return Screen.height;
    }

    /// <summary>
    /// A time in seconds as minutes, seconds and milliseconds, e.g. 65.25 gives "1:05.250"; cut to
    /// the millisecond, as the game stores lap times.
    /// </summary>
    public static string FloatToTimeStr(float time)
    {
        if (time < 0)
        {
            time = 0;
        }

        int totalMilliseconds = (int)(time * 1000f);
        // Whole milliseconds read back as seconds (score / 1000f) can land a hair under them.
        if ((totalMilliseconds + 1) / 1000f <= time)
        {
            totalMilliseconds++;
        }

        int minutes = totalMilliseconds / 60000;
        int seconds = (totalMilliseconds / 1000) % 60;
        int milliseconds = totalMilliseconds % 1000;

        return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}.{2:000}", minutes, seconds, milliseconds);
    }

    /// <summary>
    /// Same form as FloatToTimeStr, so goal times (whole seconds) and best times compare at a
    /// glance: 90 gives "1:30.000".
    /// </summary>
    public static string GetTime(float time)
    {
        return FloatToTimeStr(time);
    }

    /// <summary>
    /// Position is 1-based; anything outside the scoring places gives 0.
    /// </summary>
    public static int GetChampionshipPoints(int position)
    {
        if (position < 1 || position > championshipPoints.Length)
        {
            return 0;
        }

        return championshipPoints[position - 1];
    }
}
