// Small working replacement for the maker's MelviRix.Data.CSVFile assembly: writes one provider's
// exported channels as a CSV file. With FileHeaderOutput the file starts with name,value rows
// (software, version, start, end, interval, data count) and a row of group names; then comes the
// column row (No, Time, one column per channel, and with AlarmDataOutput one alarm column per
// channel holding the levels past their limit) and a row per exported sample.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MelviRix.Data.Core;

namespace MelviRix.Data.CSVFile
{
    public class CSVFileSetting
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public double Interval { get; set; }
    }

    public class ExportSetting
    {
        public string GroupName { get; set; }
        public int Index { get; set; }
        public int Channel { get; set; }
    }

    public class CSVWriter
    {
        private const string TimeFormat = "yyyy/MM/dd HH:mm:ss.fff";

        private readonly CSVFileSetting setting;
        private StreamWriter writer;

        public CSVWriter(CSVFileSetting setting)
        {
            this.setting = setting;
        }

        public string SoftwareName { get; set; }
        public string SoftwareVersion { get; set; }
        public bool FileHeaderOutput { get; set; }
        public bool AlarmDataOutput { get; set; }

        public void Open(string path)
        {
            writer = new StreamWriter(path, false, Encoding.UTF8);
        }

        public void WriteHeader(IDataProvider provider, long dataNum, List<ExportSetting> settings)
        {
            List<TagInfo> tags = settings.Select(s => FindTag(provider, s)).ToList();
            if (FileHeaderOutput)
            {
                WriteRow("Software", SoftwareName);
                WriteRow("Version", SoftwareVersion);
                WriteRow("Start", setting.StartTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
                WriteRow("End", setting.EndTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
                WriteRow("Interval", setting.Interval.ToString(CultureInfo.InvariantCulture));
                WriteRow("DataNum", dataNum.ToString(CultureInfo.InvariantCulture));
                WriteRow(new[] { "Group", "" }.Concat(settings.Select(s => s.GroupName)));
            }

            IEnumerable<string> columns = new[] { "No", "Time" }.Concat(tags.Select(t => t.tagNo));
            if (AlarmDataOutput)
            {
                columns = columns.Concat(tags.Select(t => "Alarm " + t.tagNo));
            }
            WriteRow(columns);
        }

        public void AppendOneData(IDataProvider provider, long dataNo, List<ExportSetting> settings)
        {
            provider.GetTime(dataNo, out DateTime time);
            List<string> values = new List<string>();
            List<string> alarms = new List<string>();
            foreach (ExportSetting s in settings)
            {
                TagInfo tag = FindTag(provider, s);
                provider.GetChannel(provider.Tags.IndexOf(tag)).GetData(dataNo, out double value, out _, out _);
                values.Add(double.IsNaN(value) ? "" : value.ToString("F" + tag.channelInfo.decimalPoint, CultureInfo.InvariantCulture));
                ChannelInfo info = tag.channelInfo;
                alarms.Add(string.Join(" ", Enumerable.Range(0, info.alarmTypes.Length)
                    .Where(l => AlarmHelper.IsAlarm(info.alarmTypes[l], info.alarmValues[l], value))
                    .Select(l => "AL" + (l + 1))));
            }

            IEnumerable<string> row = new[] { dataNo.ToString(CultureInfo.InvariantCulture), time.ToString(TimeFormat, CultureInfo.InvariantCulture) }.Concat(values);
            WriteRow(AlarmDataOutput ? row.Concat(alarms) : row);
        }

        public void Close()
        {
            writer.Dispose();
            writer = null;
        }

        private static TagInfo FindTag(IDataProvider provider, ExportSetting s)
        {
            return provider.Tags.First(t => t.channelInfo.no == s.Channel);
        }

        private void WriteRow(params string[] fields)
        {
            WriteRow((IEnumerable<string>)fields);
        }

        /// <summary>
        /// A field holding a comma, quote or line break is quoted, with its quotes doubled.
        /// </summary>
        private void WriteRow(IEnumerable<string> fields)
        {
            writer.WriteLine(string.Join(",", fields.Select(f => (f ?? "").IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0
                ? f : "\"" + f.Replace("\"", "\"\"") + "\"")));
        }
    }
}
