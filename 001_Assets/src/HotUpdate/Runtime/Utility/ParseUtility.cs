/*
 * Parses floats with the invariant culture, so a dot is the decimal separator on any device
 * locale. ParseFloat throws on bad input, while TryParseFloat returns the given default.
 */
using System.Globalization;

namespace GameMain
{
    public static class ParseUtility
    {
        public static float ParseFloat(string value)
        {
            return float.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);
        }
        
        public static float TryParseFloat(string value, float defaultResult = 0)
        {
            float result;
            if (!float.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                return defaultResult;
            }

            return result;
        }
    }
}
