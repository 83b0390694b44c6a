/*
 * Holds an ordered list of temperature thresholds and classifies a reading by the first threshold
 * it breaches.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.ApplicationServices.Alarms.Thresholds
{
    public class TemperatureThresholdConfiguration
    {
        public TemperatureThresholdConfiguration(IEnumerable<Threshold> thresholds)
        {
            // ToList copies the sequence into a new list, so later changes to the source do not
            // change it; a null argument throws.
            m_thresholds = thresholds.ToList();
        }

        public IEnumerable<Threshold> Thresholds => m_thresholds;


        /// <summary>
        /// A high threshold is breached above Rising and a low threshold below Falling, with strict
        /// comparisons. For example, with high Rising 70 followed by low Falling 0, a reading of 75
        /// gives High, -5 gives Low, and 70 gives Normal. An empty list gives Normal.
        /// </summary>
        public TemperatureEvaluation Evaluate(int temperature)
        {
            foreach (var threshold in m_thresholds)
            {
                if (threshold.IsHighCondition && temperature > threshold.Rising)
                    return TemperatureEvaluation.High;

                if (!threshold.IsHighCondition && temperature < threshold.Falling)
                    return TemperatureEvaluation.Low;
            }

            return TemperatureEvaluation.Normal;
        }

        public class Threshold
        {
            public int Rising { get; set; }
            public int Falling { get; set; }
            public bool IsHighCondition { get; set; }
        }

        private readonly List<Threshold> m_thresholds;
    }
}
