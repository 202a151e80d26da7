/*
 * Holds turnover percentages keyed by zone id; AddZone inserts one entry per zone into
 * zonesPercents.
 */
using LORREDOR.Displayer.Turnover;

namespace LORREDOR.Displayer.Turnover
{
    public class ZonesTurnoverPercentResponse
    {
        public SerializableDictionary<int, float> zonesPercents;

        public ZonesTurnoverPercentResponse()
        {
            zonesPercents = new SerializableDictionary<int, float>();
        }

        public void AddZone(int zoneId, float percent)
        {
            zonesPercents.Add(zoneId, percent);
        }
    }
}
