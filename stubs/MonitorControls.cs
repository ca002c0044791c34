// MelviRix.WPF.Controls.Monitor, plain stand-ins for the maker's trend, status, block-bar, list,
// statistics and settings panels. They draw nothing and raise none of their events: each keeps
// what it is later asked for (groups, active group, cursors) and hands it back; marks go to the
// group's display setting. Every image is a blank bitmap of the control's size.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelviRix.Data.Core;
using MelviRix.Graph.Trend;
using MelviRix.Report.Core;

#pragma warning disable 67 // the stand-ins never raise their events

namespace MelviRix.WPF.Controls.Monitor
{
    public delegate void CursorChangedHandler(object sender, long cursorA, long cursorB);

    public delegate void SelectChannelChangedHandler(object sender, int groupNo, int waveNo);

    public delegate void SelectionRangeChangedHandler(object sender, DateTime start, DateTime end);

    public delegate void SelectedGroupChangedHandler(object sender, int groupIndex);

    public delegate bool RatedValueGetter(string tagNo, out double ratedValue);

    public delegate void SelectTagEventHandler();

    public class SMonitorGroupInfo
    {
        public IDataProvider DataProvider { get; set; }
        public DisplaySetting DisplaySetting { get; set; }
        public int MonitorGroupNo { get; set; }
    }

    public class WSingleGroupMonitorPanel : UserControl
    {
        internal long CursorA = -1;
        internal long CursorB = -1;

        public static double TrendRatio { get; set; } = 1;
        public static double DigitalRatio { get; set; } = 1;

        public int GroupNo { get; set; }

        public void GetCursor(out long cursorA, out long cursorB)
        {
            cursorA = CursorA;
            cursorB = CursorB;
        }
    }

    public class WSingleIntervalMonitorPanel : UserControl
    {
        public int GroupNo { get; set; }

        /// <summary>
        /// No trend is drawn, so a cursor has no time.
        /// </summary>
        public DateTime GetCursorTime(long dataNo) => DateTime.MinValue;
    }

    public class WMultiGroupMonitorPanel : UserControl
    {
        private readonly WSingleGroupMonitorPanel focus = new WSingleGroupMonitorPanel();

        public event EventHandler MaximizePanelEvent;
        public event EventHandler MinimizePanelEvent;
        public event CursorChangedHandler CursorChangedEvent;
        public event EventHandler TrendFocusChanged;
        public event EventHandler DetailSettingEvent;
        public event EventHandler AlarmAckEvent;

        public void Setup(IDataProvider provider, DisplaySetting setting, int x)
        {
        }

        public void UpdateData()
        {
        }

        public void SetActiveGroupNo(int groupNo) => focus.GroupNo = groupNo;

        public int GetActiveGroupNo() => focus.GroupNo;

        /// <summary>
        /// Tells the host, which then hides its status panel.
        /// </summary>
        public void MaximizePanel() => MaximizePanelEvent?.Invoke(this, EventArgs.Empty);

        public void UpdateSetting(DisplaySetting setting)
        {
        }

        public void UpdateCursor(long cursorA, long cursorB)
        {
            focus.CursorA = cursorA;
            focus.CursorB = cursorB;
        }

        public void SetFocusMonitorActiveYAxisNo(int waveNo)
        {
        }

        public WSingleGroupMonitorPanel GetFocusMonitor() => focus;

        public System.Drawing.Image GetImage() => new System.Drawing.Bitmap(System.Math.Max(1, (int)ActualWidth), System.Math.Max(1, (int)ActualHeight));
    }

    public class DataBlockViewBar : UserControl
    {
        public void Setup(IDataProvider provider)
        {
        }

        public void UpdateViewBlocks()
        {
        }
    }

    public class WStatusPanel : UserControl
    {
        public event EventHandler DisplaySettingChanged;
        public event CursorChangedHandler CursorChanged;
        public event SelectChannelChangedHandler SelectChannelChanged;

        public void SetupCursor(IDataProvider provider, DisplaySetting setting, int groupNo)
        {
        }

        public void UpdateCursor(long cursorA, long cursorB)
        {
        }
    }

    /// <summary>
    /// Cursors are kept as times; they start at the first group's first and last samples.
    /// </summary>
    public class WMultiIntervalMonitorPanel : UserControl
    {
        private List<SMonitorGroupInfo> groups = new List<SMonitorGroupInfo>();
        private int activeGroupNo;
        private DateTime cursorA;
        private DateTime cursorB;

        public bool ShowMarkTool { get; set; }
        public bool ShowAlarmTool { get; set; }
        public bool IsHistoryMode { get; set; }
        public bool ShowDetailSettingTool { get; set; }
        public bool IsLvrt { get; set; }
        public EventHandler MarkActivated { get; set; }
        public EventHandler MarkDeleted { get; set; }
        public RatedValueGetter LVRTRatedValueGetter { get; set; }

        public event EventHandler AlarmAckEvent;
        public event EventHandler DetailSettingEvent;
        public event AppendMarkEventHandler AppendMarkEvent;
        public event UpdateMarkEventHandler UpdateMarkEvent;
        public event DeleteMarkEventHandler DeleteMarkEvent;
        public event CursorChangedHandler CursorChangedEventHandler;
        public event SelectedGroupChangedHandler SelectedGroupChanged;
        public event EventHandler MarkValueChanged;

        /// <summary>
        /// The stand-in has no tool bars to refresh.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
        }

        public void Setup(List<SMonitorGroupInfo> groups)
        {
            this.groups = groups;
            IDataProvider provider = groups.Select(g => g.DataProvider).FirstOrDefault(p => p != null);
            if (provider != null)
            {
                cursorA = provider.OriginTime;
                provider.GetTime(provider.NextNo - 1, out cursorB);
            }
        }

        public void ShowDataBlockView(bool show)
        {
        }

        public void UpdateData()
        {
        }

        public void SetActiveGroupNo(int groupNo) => activeGroupNo = groupNo;

        public int GetActiveGroupNo() => activeGroupNo;

        public void AutoScaleX()
        {
        }

        public void GetCursor(out DateTime cursorA, out DateTime cursorB)
        {
            cursorA = this.cursorA;
            cursorB = this.cursorB;
        }

        /// <summary>
        /// The cursor times as data numbers of the first group, -1 without one.
        /// </summary>
        public void GetCursor(out long cursorA, out long cursorB)
        {
            IDataProvider provider = groups.Select(g => g.DataProvider).FirstOrDefault(p => p != null);
            cursorA = provider == null ? -1 : provider.GetDataNo(this.cursorA);
            cursorB = provider == null ? -1 : provider.GetDataNo(this.cursorB);
        }

        public void UpdateCursor(DateTime start, DateTime end)
        {
            cursorA = start;
            cursorB = end;
        }

        public void ChangeGroup(int groupIndex) => activeGroupNo = groupIndex;

        public System.Drawing.Image GetImage() => GetTrendImage();

        public System.Drawing.Image PrintToImage() => GetTrendImage();

        public System.Drawing.Image PrintToRangeImage() => GetTrendImage();

        public System.Drawing.Image GetTrendImage() => new System.Drawing.Bitmap(System.Math.Max(1, (int)ActualWidth), System.Math.Max(1, (int)ActualHeight));

        public void PrePrint(PrintSetting ps)
        {
        }

        /// <summary>
        /// Nothing is drawn, so nothing is printed.
        /// </summary>
        public bool Print(PrintSetting ps, List<StatisticDataModel> statisticData, System.Drawing.Printing.PageSettings pages,
            System.Drawing.Graphics gr, List<string> filePaths, string deviceSerialNo) => false;

        public void PostPrint()
        {
        }

        public bool IsMinized() => false;

        /// <summary>
        /// The mark goes to the display setting of the monitor group, under the next free number.
        /// </summary>
        public void AddMark(int monitorGroupNo, long dataNo, long groupMask, string mark, bool x)
        {
            SMonitorGroupInfo group = groups.FirstOrDefault(g => g.MonitorGroupNo == monitorGroupNo);
            if (group?.DisplaySetting == null)
            {
                return;
            }

            DateTime dataTime = DateTime.Now;
            group.DataProvider?.GetTime(dataNo, out dataTime);
            group.DisplaySetting.AddMark(new DataMark { MarkNo = -1, dataNo = dataNo, groupMask = groupMask, label = mark, time = DateTime.Now, dataTime = dataTime });
        }

        /// <summary>
        /// Removes the monitor group's marks from start to end.
        /// </summary>
        public void DeleteMark(int monitorGroupNo, int groupNo, long start, long end)
        {
            DisplaySetting setting = groups.FirstOrDefault(g => g.MonitorGroupNo == monitorGroupNo)?.DisplaySetting;
            if (setting == null)
            {
                return;
            }

            foreach (int markNo in setting.dataMarks.Where(m => m.Value.dataNo >= start && m.Value.dataNo <= end).Select(m => m.Key).ToList())
            {
                setting.dataMarks.Remove(markNo);
            }
        }

        public void UpdateMark(int monitorGroupNo, MarkBase mark, long dataNo, string param)
        {
            if (mark is MarkLVRTStatistics statistics)
            {
                statistics.DataNo = dataNo;
            }
        }

        public void UpdateWaveMathValue()
        {
        }

        public void UpdateDisplaySetting(List<DisplaySetting> settings)
        {
        }

        public void StartMonitor()
        {
        }

        public void StopMonitor()
        {
        }
    }

    public class DisplaySettingPanel : UserControl
    {
        public DisplaySettingPanel(int groupNum, int chNum, int culture)
        {
        }

        public int ActiveGroupNo { get; set; }

        public void Setup(List<IDataProvider> providers, DisplaySetting setting, LabelMode labelMode, int activeGroupNo, bool isMulti, SelectTagEventHandler selectTagFunc = null)
        {
            ActiveGroupNo = activeGroupNo;
        }
    }

    public class FastAlarmListViewPanel : UserControl
    {
        public event SelectionRangeChangedHandler SelectionRangeChanged;
        public event EventHandler UpdateAlarmListEvent;

        public bool RefreshVisible { get; set; }
        public Window Dialog { get; set; }

        public void BringToFront() => Dialog?.Activate();

        public void CloseDialog() => Dialog?.Close();

        public void Setup(List<AlarmInfo> alarms, LabelMode labelMode, int timeMode)
        {
        }

        public void UpdateSelection(object x, DateTime start, DateTime end)
        {
        }

        public void UpdateDisplaySetting(LabelMode labelMode, int timeMode)
        {
        }
    }

    public class MultiIntervalDataListViewPanel : UserControl
    {
        public event SelectionRangeChangedHandler SelectionRangeChanged;
        public event SelectedGroupChangedHandler SelectedGroupChanged;

        public Window Dialog { get; set; }

        public void BringToFront() => Dialog?.Activate();

        public void CloseDialog() => Dialog?.Close();

        public void Setup(List<SMonitorGroupInfo> groups, int activeGroupNo)
        {
        }

        public void ChangeGroup(int groupIndex)
        {
        }

        public void UpdateSelection(DateTime start, DateTime end, int groupNo)
        {
        }

        public void UpdateSelection(object x, DateTime start, DateTime end)
        {
        }

        public void UpdateDisplaySetting(List<DisplaySetting> settings)
        {
        }
    }

    public class MultiIntervalStatisticPanel : UserControl
    {
        public event EventHandler ReCalculateEvent;

        public bool isShowPercent95 { get; set; }
        public bool IsClosed { get; set; }
        public Window Dialog { get; set; }

        public void BringToFront() => Dialog?.Activate();

        public void CloseDialog() => Dialog?.Close();

        public void Setup(List<StatisticResult> results, LabelMode labelMode, int timeMode, bool dimensionAutoConvert)
        {
        }

        /// <summary>
        /// The number of results, at least 1, so a dialog sized by it has a width.
        /// </summary>
        public static int CalcValidResultNum(List<StatisticResult> results) => System.Math.Max(1, results?.Count(r => r != null) ?? 0);

        public void Calculate()
        {
        }

        public void UpdateDisplaySetting(LabelMode labelMode, int timeMode)
        {
        }
    }

    public static class TagSelectMethods
    {
        public static void ResetSelectPanel()
        {
        }
    }
}
