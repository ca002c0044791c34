// Small working replacement for the maker's MelviRix.Data.Core assembly: the provider and channel
// interfaces, tag and channel descriptions, and the display setting with its groups, waves and
// marks. A display setting is serialised as UTF-8 JSON; GetBytes, Parse, Load and Save all use
// that one form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MelviRix.Data.Utility;
using Newtonsoft.Json;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// Samples of several channels at a fixed interval. Data numbers run from OriginNo to
    /// NextNo - 1.
    /// </summary>
    public interface IDataProvider
    {
        double Interval { get; }
        List<TagInfo> Tags { get; }
        IChannel GetChannel(int index);
        long OriginNo { get; }
        long NextNo { get; }
        long DataNum { get; }
        DateTime OriginTime { get; }
        int TagNum { get; }

        /// <summary>
        /// The data number recorded nearest to the time, or -1 outside the recorded range.
        /// </summary>
        long GetDataNo(DateTime time);
        void GetTime(long dataNo, out DateTime time);
    }

    /// <summary>
    /// One channel's samples, addressed by data number. Ranges include both ends.
    /// </summary>
    public interface IChannel
    {
        void GetData(long dataNo, out double value, out DataStatus status, out byte judge);
        string GetUnit();
        int GetDeciPos();
        double GetAverage(long startNo, long endNo, out int nanCount);
        void GetNormalMinMax(long startNo, long endNo, out double min, out double max, out long minNo, out long maxNo);
        bool DataStatusExist { get; }
        void AppendData(long startNo, List<float> data);
        void CompressData();
    }

    public enum LabelMode
    {
        Channel,
        Tag,
        Description,
        Comment
    }

    public class TagInfo
    {
        public short index;
        public int devIndex;
        public int devChNo;
        public int dataType;
        public int decimalPoint;
        public string tagNo;
        public string tagComment;
        public ChannelInfo channelInfo = new ChannelInfo();
    }

    /// <summary>
    /// alarmTypes[i] and alarmValues[i] describe alarm level i + 1: type 1 is an upper limit, type 2
    /// a lower limit, any other type is off.
    /// </summary>
    public class ChannelInfo
    {
        public int no;
        public int type;
        public int decimalPoint;
        public double min;
        public double max;
        public double origMin;
        public double origMax;
        public double rangeMin;
        public double rangeMax;
        public string tagNo;
        public string tagComment;
        public string unit;
        public short[] alarmTypes = new short[4];
        public double[] alarmValues = new double[4];
    }

    public struct ColorValue
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public ColorValue(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }
    }

    public class DisplaySetting
    {
        public LabelMode labelMode;
        public int timeMode;
        public GroupSetting[] groups;
        public bool autoX;
        public bool showAlarm;
        public bool dimensionAutoConvert;
        public Dictionary<int, DataMark> dataMarks = new Dictionary<int, DataMark>();

        public DisplaySetting(int groupNum, int wavePerGroup)
        {
            groups = new GroupSetting[groupNum];
            for (int i = 0; i < groupNum; i++)
            {
                groups[i] = new GroupSetting { waves = new WaveSetting[wavePerGroup] };
            }
            Initialize(0);
        }

        /// <summary>
        /// Every group and wave becomes unused, the marks are cleared, labels show channels and
        /// the time mode is the one given.
        /// </summary>
        public void Initialize(int timeMode)
        {
            labelMode = LabelMode.Channel;
            this.timeMode = timeMode;
            autoX = true;
            showAlarm = true;
            dataMarks.Clear();
            for (int i = 0; i < groups.Length; i++)
            {
                groups[i].use = false;
                groups[i].groupName = "Group" + (i + 1);
                groups[i].cursorA = -1;
                groups[i].cursorB = -1;
                for (int j = 0; j < groups[i].waves.Length; j++)
                {
                    groups[i].waves[j] = new WaveSetting { index = (short)j, color = GroupSetting.GetColor(j) };
                }
            }
        }

        /// <summary>
        /// A mark with MarkNo -1 gets the next free number; any other number replaces the mark
        /// stored under it.
        /// </summary>
        public void AddMark(DataMark mark)
        {
            if (mark.MarkNo < 0)
            {
                mark.MarkNo = dataMarks.Count == 0 ? 0 : dataMarks.Keys.Max() + 1;
            }
            dataMarks[mark.MarkNo] = mark;
        }

        public bool Load(string path)
        {
            try
            {
                return Parse(File.ReadAllBytes(path));
            }
            catch (IOException)
            {
                return false;
            }
        }

        public bool Save(string path)
        {
            try
            {
                File.WriteAllBytes(path, GetBytes());
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public byte[] GetBytes()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// Replaces this setting's content with the serialised one; false, with the content left
        /// as it may be, when the data is not a serialised setting.
        /// </summary>
        public bool Parse(byte[] data)
        {
            try
            {
                JsonConvert.PopulateObject(Encoding.UTF8.GetString(data), this,
                    new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                return groups != null;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }

    public class GroupSetting
    {
        private static readonly ColorValue[] palette =
        {
            new ColorValue(255, 255, 0, 0),
            new ColorValue(255, 0, 128, 0),
            new ColorValue(255, 0, 0, 255),
            new ColorValue(255, 255, 140, 0),
            new ColorValue(255, 128, 0, 128),
            new ColorValue(255, 0, 139, 139),
            new ColorValue(255, 139, 69, 19),
            new ColorValue(255, 255, 0, 255),
            new ColorValue(255, 128, 128, 0),
            new ColorValue(255, 70, 130, 180),
        };

        public bool use;
        public string groupName;
        public WaveSetting[] waves;
        public long cursorA;
        public long cursorB;
        public int dataPerLine;
        public long viewStartDataNo;

        /// <summary>
        /// The palette repeats every ten indexes.
        /// </summary>
        public static ColorValue GetColor(int index)
        {
            return palette[((index % palette.Length) + palette.Length) % palette.Length];
        }
    }

    public class WaveSetting
    {
        public bool use;
        public ColorValue color;
        public int format;
        public short index;
        public int logicalChNo = -1;
        public int meterType;
        public double scaleMax;
        public double scaleMin;
        public YAxisSetting yAxis = new YAxisSetting();
        public double zoneMax;
        public double zoneMin;
    }

    public class YAxisSetting
    {
        public YAxisSetting Clone()
        {
            return (YAxisSetting)MemberwiseClone();
        }
    }

    public struct DataMark
    {
        public long dataNo;
        public DateTime dataTime;
        public long groupMask;
        public string label;
        public int MarkNo;
        public DateTime time;
    }

    public enum EnumStatisticMarkDispType
    {
        VALUE,
        AVERAGE,
        RATE
    }

    public class MarkLVRTStatisticsParam
    {
        public ColorValue color;
        public double deltaT1;
        public double deltaT2;
        public bool refT1;
        public double lowerLimit;
        public double upperLimit;
        public int type;
        public double timespan;
        public double offsetY;
        public bool displayNoteLeft;
        public string extraInfo;
    }
}
