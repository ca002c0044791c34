// Small working replacement for the maker's MelviRix.Data.Provider assembly: channels over stored
// samples, an in-memory provider, and a provider that asks its owner for blocks of samples as
// they are needed. A block arrives as raw bytes: for each data number in order, one
// little-endian float32 per tag in tag order.
using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Data.Utility;

namespace MelviRix.Data.Provider
{
    public delegate bool ReqDataEventHandler(object sender, ref long start, ref long end, out byte[] data);

    /// <summary>
    /// Samples of one channel from the provider's origin on; a sample never stored reads as NaN.
    /// </summary>
    public class FastChannelData : IChannel
    {
        private readonly TagInfo tag;
        private readonly long originNo;
        private List<float> values = new List<float>();

        /// <summary>
        /// Seconds between samples, for rates per second.
        /// </summary>
        internal readonly double Interval;

        /// <summary>
        /// Called with a data number before it is read, so its block can be loaded first.
        /// </summary>
        internal Action<long> BeforeRead;

        internal FastChannelData(TagInfo tag, long originNo, double interval, bool dataStatusExist)
        {
            this.tag = tag;
            this.originNo = originNo;
            Interval = interval;
            DataStatusExist = dataStatusExist;
        }

        public bool DataStatusExist { get; private set; }

        public List<float> GetFloatDataList()
        {
            return new List<float>(values);
        }

        public void GetData(long dataNo, out double value, out DataStatus status, out byte judge)
        {
            BeforeRead?.Invoke(dataNo);
            long i = dataNo - originNo;
            value = i >= 0 && i < values.Count ? values[(int)i] : double.NaN;
            status = DataStatus.Normal;
            judge = 0;
        }

        public string GetUnit()
        {
            return tag.channelInfo.unit;
        }

        public int GetDeciPos()
        {
            return tag.channelInfo.decimalPoint;
        }

        public double GetAverage(long startNo, long endNo, out int nanCount)
        {
            List<double> range = Range(startNo, endNo).Select(p => p.Value).ToList();
            nanCount = range.Count(double.IsNaN);
            return range.Count > nanCount ? range.Where(v => !double.IsNaN(v)).Average() : double.NaN;
        }

        /// <summary>
        /// NaN samples are left out; a range without any value gives NaN and numbers -1.
        /// </summary>
        public void GetNormalMinMax(long startNo, long endNo, out double min, out double max, out long minNo, out long maxNo)
        {
            min = max = double.NaN;
            minNo = maxNo = -1;
            foreach (KeyValuePair<long, double> p in Range(startNo, endNo).Where(p => !double.IsNaN(p.Value)))
            {
                if (minNo < 0 || p.Value < min)
                {
                    min = p.Value;
                    minNo = p.Key;
                }
                if (maxNo < 0 || p.Value > max)
                {
                    max = p.Value;
                    maxNo = p.Key;
                }
            }
        }

        /// <summary>
        /// Stores the samples from startNo on, over any held there before.
        /// </summary>
        public void AppendData(long startNo, List<float> data)
        {
            int start = (int)(startNo - originNo);
            while (values.Count < start + data.Count)
            {
                values.Add(float.NaN);
            }
            for (int i = 0; i < data.Count; i++)
            {
                values[start + i] = data[i];
            }
        }

        public void CompressData()
        {
            values.TrimExcess();
        }

        /// <summary>
        /// The data numbers startNo to endNo, in either order, with their values.
        /// </summary>
        internal IEnumerable<KeyValuePair<long, double>> Range(long startNo, long endNo)
        {
            for (long n = System.Math.Min(startNo, endNo); n <= System.Math.Max(startNo, endNo); n++)
            {
                GetData(n, out double value, out _, out _);
                yield return new KeyValuePair<long, double>(n, value);
            }
        }
    }

    /// <summary>
    /// Holds dataNum samples of each tag in memory.
    /// </summary>
    public class MemDataProvider : IDataProvider
    {
        private const int MaxDataNum = 10000000;

        protected readonly List<FastChannelData> channels;

        /// <summary>
        /// The last argument does not change the provider.
        /// </summary>
        public MemDataProvider(List<TagInfo> tags, long originNo, DateTime originTime, double interval, long dataNum, bool dataStatusExist, bool x)
        {
            Tags = tags;
            OriginNo = originNo;
            OriginTime = originTime;
            Interval = interval;
            DataNum = dataNum;
            channels = tags.Select(t => new FastChannelData(t, originNo, interval, dataStatusExist)).ToList();
        }

        public double Interval { get; private set; }
        public List<TagInfo> Tags { get; private set; }
        public long OriginNo { get; private set; }
        public long NextNo { get { return OriginNo + DataNum; } }
        public long DataNum { get; private set; }
        public DateTime OriginTime { get; private set; }
        public int TagNum { get { return Tags.Count; } }

        public IChannel GetChannel(int index)
        {
            return channels[index];
        }

        public long GetDataNo(DateTime time)
        {
            long dataNo = OriginNo + (long)System.Math.Round((time - OriginTime).TotalSeconds / Interval);
            return dataNo >= OriginNo && dataNo < NextNo ? dataNo : -1;
        }

        public void GetTime(long dataNo, out DateTime time)
        {
            time = OriginTime.AddSeconds((dataNo - OriginNo) * Interval);
        }

        /// <summary>
        /// Clamps a sample count to what one memory provider may hold.
        /// </summary>
        public static void CheckMaxDataNum(ref int dataNum, bool x)
        {
            dataNum = System.Math.Min(dataNum, MaxDataNum);
        }
    }

    /// <summary>
    /// Loads its samples block by block through ReqDataEvent: a block when one of its samples is
    /// first read, or all of them in LoadAllData.
    /// </summary>
    public class VirtualDataProvider : MemDataProvider
    {
        private readonly int blockDataNum;
        private readonly bool[] loaded;
        private readonly List<DataMark> marks = new List<DataMark>();

        public VirtualDataProvider(List<TagInfo> tags, long originNo, DateTime originTime, double interval, int dataNum, int blockMaxDataNum, bool dataStatusExist, bool x)
            : base(tags, originNo, originTime, interval, dataNum, dataStatusExist, x)
        {
            blockDataNum = System.Math.Max(1, blockMaxDataNum);
            loaded = new bool[(dataNum + blockDataNum - 1) / blockDataNum];
            channels.ForEach(c => c.BeforeRead = LoadBlockOf);
        }

        public event ReqDataEventHandler ReqDataEvent;

        public void AppendMark(DataMark mark)
        {
            marks.Add(mark);
        }

        /// <summary>
        /// Reports 0, then the share of blocks loaded after each one; false at the first block
        /// that cannot be had.
        /// </summary>
        public bool LoadAllData(Action<double> progress)
        {
            progress(0);
            for (int block = 0; block < loaded.Length; block++)
            {
                if (!LoadBlock(block))
                {
                    return false;
                }
                progress(100.0 * (block + 1) / loaded.Length);
            }
            return true;
        }

        private void LoadBlockOf(long dataNo)
        {
            long block = (dataNo - OriginNo) / blockDataNum;
            if (dataNo >= OriginNo && block < loaded.Length)
            {
                LoadBlock((int)block);
            }
        }

        private bool LoadBlock(int block)
        {
            if (loaded[block])
            {
                return true;
            }

            long start = OriginNo + (long)block * blockDataNum;
            long end = System.Math.Min(start + blockDataNum, NextNo) - 1;
            byte[] data;
            if (ReqDataEvent == null || !ReqDataEvent(this, ref start, ref end, out data)
                || data == null || data.Length < (end - start + 1) * TagNum * 4)
            {
                return false;
            }

            for (int c = 0; c < TagNum; c++)
            {
                List<float> values = new List<float>();
                for (long n = 0; n <= end - start; n++)
                {
                    values.Add(BitConverter.ToSingle(data, (int)((n * TagNum + c) * 4)));
                }
                channels[c].AppendData(start, values);
            }
            loaded[block] = true;
            return true;
        }
    }
}
