/*
 * Holds an ordered list of SNR thresholds and sorts one reading into High, Low or Normal.
 * TrapEvent uses it through SnrService to decide whether an SNR alarm is opened, replaced or
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.ApplicationServices.Alarms.Thresholds
{
   public class SnrThresholdConfiguration
   {
      private readonly List<Threshold> m_thresholds;

      public SnrThresholdConfiguration(IEnumerable<Threshold> thresholds)
      {
         if (thresholds == null)
         {
            throw new ArgumentNullException(nameof(thresholds));
         }
         // The list is copied once, so a lazy source is enumerated only here and later changes to
         // the source do not affect the configuration.
         m_thresholds = thresholds.ToList();
      }

      public IEnumerable<Threshold> Thresholds => m_thresholds;

      /// <summary>
      /// Thresholds are checked in list order, and the first one that fires decides the result.
      /// Comparisons are strict. Take the thresholds {high, Rising 30} and {low, Falling 10}: a
      /// reading of 35 gives High, 5 gives Low, and 30 or 10 gives Normal. An empty list always
      /// gives Normal.
      /// </summary>
      public SnrEvaluation Evaluate(int snr)
      {
         foreach (var threshold in m_thresholds)
         {
            if (threshold.IsHighCondition && snr > threshold.Rising)
            {
               return SnrEvaluation.High;
            }
            if (!threshold.IsHighCondition && snr < threshold.Falling)
            {
               return SnrEvaluation.Low;
            }
         }

         return SnrEvaluation.Normal;
      }

      public class Threshold
      {
         /// <summary>
         /// Rising is compared only when IsHighCondition is true, and Falling only when it is
         /// false.
         /// </summary>
         public int Rising { get; set; }

         public int Falling { get; set; }

         public bool IsHighCondition { get; set; }
      }
   }
}
