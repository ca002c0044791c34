// Small working replacement for the maker's data-file readers (MelviRix.Data.DataFileAccess,
// MelviRix.Data.WDFFile, MelviRix.Data.WVFFile). Trend (.ptf) and wave (.wvf, .wdf) files are
// read in one plain text format, UTF-8, invariant culture:
//
//   MRDATA
//   id=<file id, a Guid shared by the files of one recording>
//   serial=<device serial number>
//   origin=<data number of the first sample>
//   time=<time of the first sample, ISO 8601>
//   interval=<seconds between samples>
//   tag=<channel no>|<tag no>|<comment>|<unit>|<decimals>[|<alarm type>:<alarm limit> ...]
//   mark=<data number>|<label>
//   data
//   <value>,<value>,...
//
// One tag line per channel and one mark line per mark, in any order before "data"; after it, one
// line per sample with one value per tag in tag order (an empty value or NaN is missing). Alarm
// pairs fill alarm levels 1 to 4; type 1 is an upper limit and type 2 a lower limit. The file's
// own display setting is built from its tags.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Data.WDFFile;
using MelviRix.Data.WVFFile;
using MelviRix.Message;

namespace MelviRix.Data.DataFileAccess
{
    public static class DataFileAccess
    {
        public static ErrorCode ReadDataFileInfo(string path, out List<TagInfo> tags, out long originNo, out DateTime originTime,
            out double interval, out int dataNum, out DisplaySetting setting, out Guid id, out string deviceSerialNo)
        {
            PlainDataFile file;
            ErrorCode ec = PlainDataFile.Read(path, out file);
            tags = file.Tags;
            originNo = file.OriginNo;
            originTime = file.OriginTime;
            interval = file.Interval;
            dataNum = file.Samples.Count;
            setting = ec == ErrorCode.Success ? file.MakeDisplaySetting() : null;
            id = file.Id;
            deviceSerialNo = file.Serial;
            return ec;
        }

        public static ErrorCode ReadDataMarks(string path, out List<DataMark> marks)
        {
            PlainDataFile file;
            ErrorCode ec = PlainDataFile.Read(path, out file);
            marks = file.Marks;
            return ec;
        }

        /// <summary>
        /// The samples start to end as VirtualDataProvider's raw bytes; the range is first cut to
        /// the recorded one, and an empty range fails.
        /// </summary>
        public static ErrorCode ReadScanData(string path, ref long start, ref long end, out byte[] data)
        {
            data = null;
            PlainDataFile file;
            ErrorCode ec = PlainDataFile.Read(path, out file);
            start = System.Math.Max(start, file.OriginNo);
            end = System.Math.Min(end, file.OriginNo + file.Samples.Count - 1);
            if (ec == ErrorCode.Success && start > end)
            {
                ec = ErrorCode.ProviderReadFileFailed;
            }

            if (ec == ErrorCode.Success)
            {
                List<byte> bytes = new List<byte>();
                for (long n = start; n <= end; n++)
                {
                    foreach (float value in file.Samples[(int)(n - file.OriginNo)])
                    {
                        bytes.AddRange(BitConverter.GetBytes(value));
                    }
                }
                data = bytes.ToArray();
            }
            return ec;
        }
    }

    public interface IDataFileReader
    {
        bool OpenDataFile(string path);
        DisplaySetting GetDisplaySetting();
        IDataProvider GetDataProvider();
        string DeviceSerialNo { get; }
        bool LoadAllDataBlock(BackgroundWorker work, int fileIndex, int fileNum);
    }

    /// <summary>
    /// Reads a whole wave file into memory when it is opened: a .wdf file into a
    /// WDFFileDataProvider, any other into a WVFFileDataProvider.
    /// </summary>
    public class WaveDataFileReader : IDataFileReader
    {
        private IDataProvider provider;
        private DisplaySetting setting;

        public string DeviceSerialNo { get; private set; } = "";

        public bool OpenDataFile(string path)
        {
            provider = null;
            PlainDataFile file;
            if (PlainDataFile.Read(path, out file) != ErrorCode.Success)
            {
                return false;
            }

            MemDataProvider p = Path.GetExtension(path).ToLower() == ".wdf"
                ? (MemDataProvider)new WDFFileDataProvider(file.Tags, file.OriginNo, file.OriginTime, file.Interval, file.Samples.Count)
                : new WVFFileDataProvider(file.Tags, file.OriginNo, file.OriginTime, file.Interval, file.Samples.Count);
            for (int c = 0; c < file.Tags.Count; c++)
            {
                p.GetChannel(c).AppendData(file.OriginNo, file.Samples.Select(s => s[c]).ToList());
            }

            provider = p;
            setting = file.MakeDisplaySetting();
            DeviceSerialNo = file.Serial;
            return true;
        }

        public DisplaySetting GetDisplaySetting()
        {
            return setting;
        }

        public IDataProvider GetDataProvider()
        {
            return provider;
        }

        /// <summary>
        /// The samples were read on open; this reports the file's share of progress as done.
        /// </summary>
        public bool LoadAllDataBlock(BackgroundWorker work, int fileIndex, int fileNum)
        {
            work.ReportProgress((fileIndex + 1) * 100 / fileNum);
            return provider != null;
        }
    }

    internal class PlainDataFile
    {
        private const string Magic = "MRDATA";

        internal Guid Id;
        internal string Serial = "";
        internal long OriginNo;
        internal DateTime OriginTime;
        internal double Interval = 1.0;
        internal List<TagInfo> Tags = new List<TagInfo>();
        internal List<DataMark> Marks = new List<DataMark>();
        internal List<float[]> Samples = new List<float[]>();

        /// <summary>
        /// Always gives a file; on failure it is empty.
        /// </summary>
        internal static ErrorCode Read(string path, out PlainDataFile file)
        {
            file = new PlainDataFile();
            if (!File.Exists(path))
            {
                return ErrorCode.FailedToOpenFile;
            }

            try
            {
                PlainDataFile read = new PlainDataFile();
                read.Parse(File.ReadAllLines(path));
                file = read;
                return ErrorCode.Success;
            }
            catch (FormatException)
            {
                return ErrorCode.ProviderReadFileFailed;
            }
            catch (IndexOutOfRangeException)
            {
                return ErrorCode.ProviderReadFileFailed;
            }
        }

        internal static bool IsPlainDataFile(string path)
        {
            return File.Exists(path) && File.ReadLines(path).FirstOrDefault() == Magic;
        }

        internal DisplaySetting MakeDisplaySetting()
        {
            return DisplaySettingHelper.Construct(Tags, 1000, DataHelper.NUM_WavePerGroup, LabelMode.Channel, false);
        }

        private void Parse(string[] lines)
        {
            if (lines.Length == 0 || lines[0] != Magic)
            {
                throw new FormatException("not a plain data file");
            }

            int i = 1;
            for (; i < lines.Length && lines[i] != "data"; i++)
            {
                int eq = lines[i].IndexOf('=');
                string key = eq < 0 ? lines[i] : lines[i].Substring(0, eq);
                string value = eq < 0 ? "" : lines[i].Substring(eq + 1);
                switch (key)
                {
                    case "id": Id = Guid.Parse(value); break;
                    case "serial": Serial = value; break;
                    case "origin": OriginNo = long.Parse(value, CultureInfo.InvariantCulture); break;
                    case "time": OriginTime = DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); break;
                    case "interval": Interval = ParseNumber(value); break;
                    case "tag": Tags.Add(ParseTag(value.Split('|'), Tags.Count)); break;
                    case "mark": Marks.Add(ParseMark(value.Split(new[] { '|' }, 2))); break;
                }
            }

            for (i++; i < lines.Length; i++)
            {
                if (lines[i].Length > 0)
                {
                    string[] values = lines[i].Split(',');
                    Samples.Add(Tags.Select((t, c) => c < values.Length && values[c].Trim().Length > 0 ? (float)ParseNumber(values[c]) : float.NaN).ToArray());
                }
            }
        }

        private static TagInfo ParseTag(string[] fields, int index)
        {
            TagInfo tag = new TagInfo { index = (short)index, devChNo = index, tagNo = fields[1], tagComment = fields[2] };
            tag.channelInfo.no = int.Parse(fields[0], CultureInfo.InvariantCulture);
            tag.channelInfo.tagNo = fields[1];
            tag.channelInfo.tagComment = fields[2];
            tag.channelInfo.unit = fields[3];
            tag.decimalPoint = tag.channelInfo.decimalPoint = int.Parse(fields[4], CultureInfo.InvariantCulture);
            for (int level = 0; level + 5 < fields.Length && level < 4; level++)
            {
                string[] alarm = fields[level + 5].Split(':');
                tag.channelInfo.alarmTypes[level] = short.Parse(alarm[0], CultureInfo.InvariantCulture);
                tag.channelInfo.alarmValues[level] = ParseNumber(alarm[1]);
            }
            return tag;
        }

        private DataMark ParseMark(string[] fields)
        {
            long dataNo = long.Parse(fields[0], CultureInfo.InvariantCulture);
            DateTime time = OriginTime.AddSeconds((dataNo - OriginNo) * Interval);
            return new DataMark { dataNo = dataNo, dataTime = time, groupMask = -1L, label = fields[1], MarkNo = Marks.Count, time = time };
        }

        private static double ParseNumber(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}

namespace MelviRix.Data.WDFFile
{
    public class WDFFileDataProvider : MemDataProvider
    {
        internal WDFFileDataProvider(List<TagInfo> tags, long originNo, DateTime originTime, double interval, long dataNum)
            : base(tags, originNo, originTime, interval, dataNum, false, false)
        {
        }
    }

    public class WDFDataFileReader : DataFileAccess.WaveDataFileReader
    {
    }
}

namespace MelviRix.Data.WVFFile
{
    public class WVFFileDataProvider : MemDataProvider
    {
        internal WVFFileDataProvider(List<TagInfo> tags, long originNo, DateTime originTime, double interval, long dataNum)
            : base(tags, originNo, originTime, interval, dataNum, false, false)
        {
        }
    }
}
