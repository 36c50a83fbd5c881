// Stand-in for the AndroidNativeFunctions plugin (device information; not shipped with the project): it
// reads the processor's clock from this machine's /proc/cpuinfo instead of Android.
using System.Globalization;
using System.IO;

public static class AndroidNativeFunctions
{
    /// <summary>
    /// The first processor's clock in GHz, or 0 where the machine does not tell it.
    /// </summary>
    public static float CpuFrequencyGHz()
    {
        if (!File.Exists("/proc/cpuinfo"))
            return 0f;
        foreach (string line in File.ReadLines("/proc/cpuinfo"))
        {
            if (line.StartsWith("cpu MHz"))
            {
                float mhz;
                if (float.TryParse(line.Substring(line.IndexOf(':') + 1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out mhz))
                    return mhz / 1000f;
            }
        }
        return 0f;
    }
}
