// Small working replacement for the maker's LibChannelMath assembly: a least-squares straight line
// over a range of a channel's samples, and their root mean square. Missing samples (NaN) are left
// out; rates are per second.
using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;

namespace LibChannelMath
{
    public class StraightLineFit
    {
        private readonly double slope;
        private readonly double intercept;
        private readonly long startNo;
        private readonly double interval;

        /// <summary>
        /// Fits value = slope * seconds after startNo + intercept. Fewer than two samples, or
        /// all at one time, give NaN.
        /// </summary>
        public StraightLineFit(IChannel ch, long startNo, long endNo)
        {
            this.startNo = startNo;
            interval = ch is FastChannelData fast ? fast.Interval : 1.0;
            List<KeyValuePair<long, double>> points = Samples(ch, startNo, endNo).ToList();
            double meanX = points.Count > 0 ? points.Average(p => X(p.Key)) : double.NaN;
            double meanY = points.Count > 0 ? points.Average(p => p.Value) : double.NaN;
            double sxx = points.Sum(p => (X(p.Key) - meanX) * (X(p.Key) - meanX));
            double sxy = points.Sum(p => (X(p.Key) - meanX) * (p.Value - meanY));
            slope = sxx > 0 ? sxy / sxx : double.NaN;
            intercept = meanY - slope * meanX;
        }

        public void GetLineFitParam(out double slope, out double intercept)
        {
            slope = this.slope;
            intercept = this.intercept;
        }

        public double GetFitValue(long dataNo)
        {
            return slope * X(dataNo) + intercept;
        }

        public static string GetChangeRateUnit(IChannel ch)
        {
            return ch.GetUnit() + "/s";
        }

        internal static IEnumerable<KeyValuePair<long, double>> Samples(IChannel ch, long startNo, long endNo)
        {
            for (long n = Math.Min(startNo, endNo); n <= Math.Max(startNo, endNo); n++)
            {
                ch.GetData(n, out double value, out _, out _);
                if (!double.IsNaN(value))
                {
                    yield return new KeyValuePair<long, double>(n, value);
                }
            }
        }

        private double X(long dataNo)
        {
            return (dataNo - startNo) * interval;
        }
    }

    public class RMSCalculator
    {
        /// <summary>
        /// NaN when the range holds no sample.
        /// </summary>
        public double CalcRMS(IChannel ch, long startNo, long endNo)
        {
            List<double> values = StraightLineFit.Samples(ch, startNo, endNo).Select(p => p.Value).ToList();
            return values.Count > 0 ? Math.Sqrt(values.Average(v => v * v)) : double.NaN;
        }
    }
}
