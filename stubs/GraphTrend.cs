// Plain stand-ins for the types of the maker's trend graph (MelviRix.Graph.Trend) and
// acquisition engine (MelviRix.DAQEngine) that the library passes through.
using MelviRix.Data.Core;

namespace MelviRix.Graph.Trend
{
    public delegate void AppendMarkEventHandler(object sender, int monitorGroupNo, long dataNo, long groupMask, string mark);

    public delegate void UpdateMarkEventHandler(object sender, int monitorGroupNo, MarkBase mark, long dataNo, string param);

    public delegate void DeleteMarkEventHandler(object sender, int monitorGroupNo, int dataNo, long groupMask, long mark);

    /// <summary>
    /// A mark drawn on the trend.
    /// </summary>
    public class MarkBase
    {
    }

    public class MarkLVRTStatistics : MarkBase
    {
        public long DataNo { get; set; }
    }
}

namespace MelviRix.DAQEngine
{
    public class MonitorGroupInfo
    {
        public IDataProvider DataProvider { get; set; }
        public DisplaySetting DisplaySetting { get; set; }
        public int MonitorGroupNo { get; set; }
    }
}
