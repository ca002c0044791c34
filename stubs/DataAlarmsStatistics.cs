// Small working replacement for the alarm and statistic types of the maker's MelviRix.Data.Core
// assembly: alarms found from the channels' alarm limits, and per-channel statistics of a
// display group's waves over a range of data numbers.
using System;
using System.Collections.Generic;
using System.Linq;
using LibChannelMath;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// An alarm still on at the end of the data has AlarmOffDataNo -1.
    /// </summary>
    public class AlarmInfo
    {
        public TagInfo TagInfo { get; set; }
        public long AlarmOnDataNo { get; set; }
        public long AlarmOffDataNo { get; set; }
        public double Interval { get; set; }
        public int AlarmLevel { get; set; }
        public AlarmType AlarmType { get; set; }
        public DateTime AlarmOnTime { get; set; }
        public DateTime AlarmOffTime { get; set; }
    }

    /// <summary>
    /// Holds the channel's alarm type code (ChannelInfo.alarmTypes): 1 upper limit, 2 lower limit.
    /// </summary>
    public enum AlarmType
    {
    }

    /// <summary>
    /// Orders by start time, then start data number, channel and level, so distinct alarms never
    /// compare equal.
    /// </summary>
    public class ByAlarmTime : IComparer<AlarmInfo>
    {
        public int Compare(AlarmInfo x, AlarmInfo y)
        {
            int result = x.AlarmOnTime.CompareTo(y.AlarmOnTime);
            if (result == 0) result = x.AlarmOnDataNo.CompareTo(y.AlarmOnDataNo);
            if (result == 0) result = x.TagInfo.channelInfo.no.CompareTo(y.TagInfo.channelInfo.no);
            if (result == 0) result = x.AlarmLevel.CompareTo(y.AlarmLevel);
            return result;
        }
    }

    public static class AlarmHelper
    {
        private const short UpperLimit = 1;
        private const short LowerLimit = 2;

        /// <summary>
        /// Scans data numbers startNo to endNo - 1 of every channel; each stretch of samples past
        /// a level's limit is one alarm. Progress is reported over totalNum samples, of which
        /// processedNum were done before.
        /// </summary>
        public static void AddAlarms(ref SortedSet<AlarmInfo> alarms, ref List<AlarmInfo> changedAlarms, IDataProvider provider,
            long startNo, long endNo, long processedNum, long totalNum, Action<int> reportProgress)
        {
            for (int c = 0; c < provider.TagNum; c++)
            {
                ChannelInfo info = provider.Tags[c].channelInfo;
                IChannel ch = provider.GetChannel(c);
                for (int level = 0; level < info.alarmTypes.Length && level < info.alarmValues.Length; level++)
                {
                    AlarmInfo alarm = null;
                    for (long n = startNo; n < endNo; n++)
                    {
                        ch.GetData(n, out double value, out _, out _);
                        bool on = IsAlarm(info.alarmTypes[level], info.alarmValues[level], value);
                        provider.GetTime(n, out DateTime time);
                        if (on && alarm == null)
                        {
                            alarm = new AlarmInfo
                            {
                                TagInfo = provider.Tags[c],
                                AlarmOnDataNo = n,
                                AlarmOffDataNo = -1,
                                Interval = provider.Interval,
                                AlarmLevel = level + 1,
                                AlarmType = (AlarmType)info.alarmTypes[level],
                                AlarmOnTime = time,
                            };
                            alarms.Add(alarm);
                            changedAlarms.Add(alarm);
                        }
                        else if (!on && alarm != null)
                        {
                            alarm.AlarmOffDataNo = n;
                            alarm.AlarmOffTime = time;
                            alarm = null;
                        }
                    }
                }

                if (reportProgress != null && totalNum > 0)
                {
                    reportProgress((int)((processedNum + (endNo - startNo) * (c + 1) / provider.TagNum) * 100 / totalNum));
                }
            }
        }

        internal static bool IsAlarm(short type, double limit, double value)
        {
            return (type == UpperLimit && value > limit) || (type == LowerLimit && value < limit);
        }
    }

    /// <summary>
    /// The statistics of one monitor group's display group; ReportMaker writes its rows.
    /// </summary>
    public class StatisticResult
    {
        internal int MonitorGroupNo;
        internal int GroupNo;
        internal readonly List<ChannelStatistic> Channels = new List<ChannelStatistic>();
    }

    internal class ChannelStatistic
    {
        internal TagInfo Tag;
        internal double Min;
        internal double Max;
        internal double Average;
        internal double Rms;
    }

    public class DataStatistics
    {
        private int monitorGroupNo;
        private IDataProvider provider;
        private int groupNo;
        private DisplaySetting setting;

        public void Setup(int monitorGroupNo, IDataProvider provider, int groupNo, DisplaySetting setting)
        {
            this.monitorGroupNo = monitorGroupNo;
            this.provider = provider;
            this.groupNo = groupNo;
            this.setting = setting;
        }

        /// <summary>
        /// Min, max, average and RMS over startNo to endNo of each used wave of the group whose
        /// channel the provider has. processedNum grows by the samples read.
        /// </summary>
        public StatisticResult GenerateStatisticResult(long startNo, long endNo, ref long processedNum, long totalNum, Action<int> reportProgress)
        {
            StatisticResult result = new StatisticResult { MonitorGroupNo = monitorGroupNo, GroupNo = groupNo };
            if (groupNo < 0 || groupNo >= setting.groups.Length)
            {
                return result;
            }

            foreach (WaveSetting wave in setting.groups[groupNo].waves.Where(w => w.use))
            {
                int index = provider.Tags.FindIndex(t => t.channelInfo.no == wave.logicalChNo);
                if (index < 0)
                {
                    continue;
                }

                IChannel ch = provider.GetChannel(index);
                ChannelStatistic statistic = new ChannelStatistic { Tag = provider.Tags[index] };
                ch.GetNormalMinMax(startNo, endNo, out statistic.Min, out statistic.Max, out _, out _);
                statistic.Average = ch.GetAverage(startNo, endNo, out _);
                statistic.Rms = new RMSCalculator().CalcRMS(ch, startNo, endNo);
                result.Channels.Add(statistic);

                processedNum += endNo - startNo + 1;
                if (reportProgress != null && totalNum > 0)
                {
                    reportProgress((int)System.Math.Min(100, processedNum * 100 / totalNum));
                }
            }
            return result;
        }
    }
}
