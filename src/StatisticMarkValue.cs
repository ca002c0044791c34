/*
 * Computes the display text of one statistic mark from a channel's data. The constructor moves the
 * base cursor by the row's T to get the mark's data number CursorB. DeltaT1 and DeltaT2 then open
 * a window of data numbers before and after it, with the provider's interval converting times into
 * sample counts. CalcMarkValue picks a method by mark type: a single sample at CursorB, or the
 * average, maximum, minimum or RMS over the window, or a line fit over the window that gives a
 * change rate and response time. The result is formatted with the channel's unit.
 */
using MelviRix.Data.Core;
using MelviRix.Data.Utility;
using System;
using System.Linq;

namespace MelviRix.Monitor
{
    using Math = System.Math;

    public class StatisticMarkValue
    {
        private IDataProvider provider;
        private IChannel ch;
        private StatisticMarkSetting param;

        public long CurosrA
        {
            get; private set;
        }

        public long CursorB
        {
            get; private set;
        }

        /// <summary>
        /// The fields must be set before GetDataNo runs, because it reads param and the provider's
        /// interval. With interval 0.01, T 100 and base 1000, CursorB = 1000 + round(0.1 / 0.01) =
        /// 1010.
        /// </summary>
        public StatisticMarkValue(IDataProvider provider, IChannel ch, long tNo, StatisticMarkSetting mark)
        {
            this.provider = provider;
            this.ch = ch;
            this.param = mark;

            CurosrA = tNo;
            CursorB = GetDataNo(tNo);
        }

        //*********************************************************
        // 統計標注の、統計方法に基づき標注表格の値・変化率・応答時間を計算する
        //**********************************************************
        public string CalcMarkValue()
        {
            // Any type other than the five named ones, ChangeRateAndResponse included, takes the
            // change-rate branch.
            string retValue = "";
            if (param.MarkType == (int)STATISTICS_TYPE.Instantaneous)
            {
                retValue = MakeInstantDataValueString();
            }
            else if (param.MarkType == (int)STATISTICS_TYPE.Average)
            {
                double avg = CalcAverageValue();
                retValue = MakeDataValueString(avg);
            }
            else if (param.MarkType == (int)STATISTICS_TYPE.Max)
            {
                double max = CalcMaxValue();
                retValue = MakeDataValueString(max);
            }
            else if (param.MarkType == (int)STATISTICS_TYPE.Min)
            {
                double min = CalcMinValue();
                retValue = MakeDataValueString(min);
            }
            else if (param.MarkType == (int)STATISTICS_TYPE.RMS)
            {
                double rms = CalcRMSValue();
                retValue = MakeDataValueString(rms);
            }
            else
            {
                double changeRate;
                double respTime;
                CalcChangeRate(out changeRate, out respTime, out _, out _);
                retValue = MakeChangeRateAndResponseTimeString(changeRate, respTime);
            }
            return retValue;
        }


        /// <summary>
        /// 測定値の統計標注値文字列を計算する（瞬時値）。
        /// </summary>
        private string MakeInstantDataValueString()
        {
            string retValue = "";

            IChannel ch = GetChannel();
            if (null != ch)
            {
                double value;
                byte judge;
                DataStatus status;

                // Only this path passes the sample's own status to the formatter; the window
                // statistics are always formatted as Normal.
                ch.GetData(CursorB, out value, out status, out judge);

                string unit = ch.GetUnit();
                retValue = DataHelper.ConvertValueToString(value, status, ch.GetDeciPos(), unit, 2);
            }

            return retValue;
        }

        /// <summary>
        /// 測定値の統計標注値文字列を計算する（平均値、最大値、最小値、RMS）。
        /// </summary>
        /// <param name="value"></param>
        private string MakeDataValueString(double value)
        {
            string retValue = "";

            IChannel ch = GetChannel();
            if (null != ch)
            {
                string unit = ch.GetUnit();
                retValue = DataHelper.ConvertValueToString(value, DataStatus.Normal, ch.GetDeciPos(), unit, 2);
            }

            return retValue;
        }

        /// <summary>
        /// 測定値の変化率及び応答時間統計標注値文字列を計算する。
        /// </summary>
        private string MakeChangeRateAndResponseTimeString(double changeRate, double responseTime)
        {
            string retValue = "";

            IChannel ch = GetChannel();
            if (null != ch)
            {
                string unit = LibChannelMath.StraightLineFit.GetChangeRateUnit(ch);
                // The rate is shown with four decimals regardless of the channel's decimal
                // position, and the response time follows on a new line.
                retValue = DataHelper.ConvertValueToString(changeRate, DataStatus.Normal, 4, unit, 2);

                string sRespTime = FormatTimeSpan(responseTime);
                retValue += "\r\n" + sRespTime;
            }

            return retValue;
        }

        /// <summary>
        /// Picks the largest unit the number of seconds exceeds: 90 gives "1.50min", 0.0025 gives
        /// "2.50ms", and exactly 3600 gives "60.00min" because each test is strict. Values at or
        /// below 0.000001, zero and negatives included, give an empty string.
        /// </summary>
        private string FormatTimeSpan(double time)
        {
            string retValue = "";

            if (time > 3600)
            {
                retValue = String.Format("{0:0.00}h", time / 3600);
            }
            else if (time > 60)
            {
                retValue = String.Format("{0:0.00}min", time / 60);
            }
            else if (time > 1)
            {
                retValue = String.Format("{0:0.00}s", time);
            }
            else if (time > 0.001)
            {
                retValue = String.Format("{0:0.00}ms", time * 1000);
            }
            else if (time > 0.000001)
            {
                retValue = String.Format("{0:0.00}us", time * 1000 * 1000);
            }

            return retValue;
        }

        /// <summary>
        /// Window start: DeltaT1 50 with interval 0.01 rounds to 5 samples, moving CursorB 1010
        /// back to 1005.
        /// </summary>
        private long GetDeltaT1DataNo()
        {
            long delt1No = CursorB - (long)Math.Round(param.DeltaT1 / 1000.0 / GetInterval());
            return delt1No;
        }

        /// <summary>
        /// Window end: DeltaT2 200 with interval 0.01 rounds to 20 samples, moving CursorB 1010
        /// forward to 1030.
        /// </summary>
        private long GetDeltaT2DataNo()
        {
            long delt2No = CursorB + (long)Math.Round(param.DeltaT2 / 1000.0 / GetInterval());
            return delt2No;
        }

        private long GetDataNo(long tNo)
        {
            long dataNo = tNo + (long)Math.Round(param.T / 1000.0 / GetInterval());
            return dataNo;
        }

        private double CalcAverageValue()
        {
            long delt1No = GetDeltaT1DataNo();
            long delt2No = GetDeltaT2DataNo();

            double avg = GetChannel().GetAverage(delt1No, delt2No, out int nNaNCount);

            return avg;
        }

        /// <summary>
        /// The change rate is the slope of the line fitted over the window. The response time
        /// scales the raw sample difference between the window ends by the ScaleMax–ScaleMin span
        /// as a percentage, then divides by the rate: a difference of 10, limits 90 and 10, and a
        /// rate of 2 give 10 × 80 / 100 / 2 = 4.
        /// </summary>
        private void CalcChangeRate(out double changeRate, out double responseTime, out double deltaT1Value, out double deltaT2Value)
        {
            long delt1No = GetDeltaT1DataNo();
            long delt2No = GetDeltaT2DataNo();
            IChannel ch = GetChannel();
            LibChannelMath.StraightLineFit fit = new LibChannelMath.StraightLineFit(ch, delt1No, delt2No);

            fit.GetLineFitParam(out changeRate, out _);
            deltaT1Value = fit.GetFitValue(delt1No);
            deltaT2Value = fit.GetFitValue(delt2No);

            double valueA, valueB;
            DataStatus status;
            byte judge;
            ch.GetData(delt1No, out valueA, out status, out judge);
            ch.GetData(delt2No, out valueB, out status, out judge);

            responseTime = (valueB - valueA) * (param.ScaleMax - param.ScaleMin) / 100 / changeRate;
        }

        private double CalcMinValue()
        {
            long delt1No = GetDeltaT1DataNo();
            long delt2No = GetDeltaT2DataNo();
            // The minimum and maximum both come from GetNormalMinMax over the same window, each
            // keeping one of its results.
            GetChannel().GetNormalMinMax(delt1No, delt2No, out double minValue, out _, out _, out _);
            return minValue;
        }

        private double CalcMaxValue()
        {
            long delt1No = GetDeltaT1DataNo();
            long delt2No = GetDeltaT2DataNo();

            GetChannel().GetNormalMinMax(delt1No, delt2No, out _, out double maxValue, out _, out _);

            return maxValue;
        }

        private double CalcRMSValue()
        {
            // RMS is delegated to a new calculator over the window bounds.
            LibChannelMath.RMSCalculator calc = new LibChannelMath.RMSCalculator();
            long delt1No = GetDeltaT1DataNo();
            long delt2No = GetDeltaT2DataNo();

            IChannel ch = GetChannel();

            return calc.CalcRMS(ch, delt1No, delt2No);
        }

        private double GetInterval()
        {
            return provider.Interval;
        }

        private IChannel GetChannel()
        {
            return ch;
        }
    }
}
