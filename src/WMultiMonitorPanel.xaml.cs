/*
 * Wraps an inner multi-group monitor control and feeds it groups of data providers with
 * per-provider display settings. Setup collects one provider per group, keeps or rebuilds one
 * display setting per provider, binds each setting to its group by index, and then calls
 * InnerSetup, which clears cursors before handing the groups to the monitor. Display settings can
 * be loaded from and saved to index-numbered files. They can also be edited through a dialog that
 * merges them into one combined setting and then splits the result back per provider. Alarm and
 * statistics panels are created once and reshown as modeless dialogs. Statistics run on a
 * BackgroundWorker, and progress is shown when the selection is large.
 */
using MelviRix.Data.Core;
using MelviRix.DAQEngine;
using MelviRix.Graph.Trend;
using MelviRix.Message;
using MelviRix.WPF.Controls.Monitor;
using CustomWindow;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace MelviRix.Monitor
{
    using Math = System.Math;

    public partial class WMultiMonitorPanel : UserControl
    {
        /// <summary>
        /// Null until Setup; entry i pairs with dataProviders[i] and, after Setup, with
        /// displaySettings[i].
        /// </summary>
        List<SMonitorGroupInfo> monitorGroups;
        /// <summary>
        /// Rebuilt by every Setup with one provider per group, in group order.
        /// </summary>
        List<IDataProvider> dataProviders;
        /// <summary>
        /// One setting per provider. LoadDisplaySetting may fill it before Setup, and Setup keeps
        /// such entries unless the helper reports them as lacking.
        /// </summary>
        List<DisplaySetting> displaySettings;
        /// <summary>
        /// Combined setting covering all providers, built by ConstructDisplaySetting or
        /// MergeDisplaySetting and split back per provider by ExtractDisplaySetting.
        /// </summary>
        DisplaySetting editDisplaySetting;
        LabelMode labelMode = LabelMode.Description;
        /// <summary>
        /// Setup passes timeMode == 1 as a flag to ConstructDisplaySetting; the raw value goes to
        /// settings and panels.
        /// </summary>
        int timeMode = 0;

        /// <summary>
        /// These panels are created on the first Show call and kept, so their event subscriptions
        /// are made only once.
        /// </summary>
        FastAlarmListViewPanel alarmListPanel;
        MultiIntervalDataListViewPanel dataListPanel;
        MultiIntervalStatisticPanel statisticsPanel;

        /// <summary>
        /// Raised with this control as sender and null arguments whenever the inner monitor raises
        /// its counterpart.
        /// </summary>
        public EventHandler AlarmAckEvent;
        public EventHandler DetailSettingEvent;

        /// <summary>
        /// Mark events are forwarded with the inner sender, not with this control.
        /// </summary>
        public AppendMarkEventHandler AppendMarkEvent;
        public UpdateMarkEventHandler UpdateMarkEvent;
        public DeleteMarkEventHandler DeleteMarkEvent;

        public EventHandler UpdateAlarmListEvent;

        /// <summary>
        /// Copied onto the inner monitor only in InnerSetup, so a change takes effect at the next
        /// Setup, accepted edit or display-param change.
        /// </summary>
        public bool IsLvrt;

        public WMultiMonitorPanel()
        {
            InitializeComponent();
            // Placeholder until Setup or an edit replaces it; SetDisplayParam may write to it
            // before then.
            this.editDisplaySetting = new DisplaySetting(20, 50);
            this.editDisplaySetting.Initialize(0);
            this.displaySettings = new List<DisplaySetting>();

            monitor.ShowMarkTool = false;
            monitor.ShowAlarmTool = true;
            monitor.IsHistoryMode = false;
            monitor.ShowDetailSettingTool = true;

            // Each relay checks for subscribers at raise time, so handlers attached after
            // construction still receive events.
            monitor.AlarmAckEvent += delegate (object sender, EventArgs args)
            {
                if (this.AlarmAckEvent != null)
                    this.AlarmAckEvent(this, null);
            };

            monitor.DetailSettingEvent += delegate (object sender, EventArgs args)
            {
                if (this.DetailSettingEvent != null)
                    this.DetailSettingEvent(this, null);
            };

            monitor.AppendMarkEvent += delegate (object sender, int monitorGroupNo, long dataNo, long groupMask, string mark)
            {
                if (this.AppendMarkEvent != null)
                    this.AppendMarkEvent(sender, monitorGroupNo, dataNo, groupMask, mark);
            };

            monitor.UpdateMarkEvent += delegate (object sender, int monitorGroupNo, MarkBase mark, long dataNo, string param)
            {
                if (this.UpdateMarkEvent != null)
                    this.UpdateMarkEvent(sender, monitorGroupNo, mark, dataNo, param);
            };

            monitor.DeleteMarkEvent += delegate (object sender, int monitorGroupNo, int dataNo, long groupMask, long mark)
            {
                if (this.DeleteMarkEvent != null)
                    this.DeleteMarkEvent(sender, monitorGroupNo, dataNo, groupMask, mark);
            };

            // The sender is passed through because OnMonitorCursorChanged needs the raising
            // interval panel to convert data numbers to times.
            monitor.CursorChangedEventHandler += delegate(object sender, long cursorA, long cursorB)
            {
                OnMonitorCursorChanged(sender, cursorA, cursorB);
            };

            monitor.SelectedGroupChanged += delegate (object sender, int groupIndex)
            {
                if (this.dataListPanel != null)
                {
                    dataListPanel.ChangeGroup(groupIndex);
                }
            };
        }

        public void Setup(List<SMonitorGroupInfo> monitorGroups)
        {
            this.monitorGroups = monitorGroups;

            dataProviders = new List<IDataProvider>();
            for (int i = 0; i < monitorGroups.Count; i++)
            {
                dataProviders.Add(monitorGroups[i].DataProvider);
            }            

            // If the helper reports that the existing settings lack something for these providers,
            // it builds one combined setting with ConstructDisplaySetting and splits it per
            // provider. After that, displaySettings holds exactly one entry per provider.
            if (DisplaySettingHelper.LackDisplaySetting(dataProviders, displaySettings))
            {
                displaySettings.Clear();
                editDisplaySetting = DisplaySettingHelper.ConstructDisplaySetting(dataProviders, 1000, 50, labelMode, timeMode == 1);
                for (int i = 0; i < dataProviders.Count; i++)
                {
                    displaySettings.Add(DisplaySettingHelper.ExtractDisplaySetting(dataProviders[i], editDisplaySetting));
                }
            }

            // Min guards against a loaded list shorter than the group list; groups beyond it keep
            // the DisplaySetting they came with.
            for (int i = 0; i < Math.Min(monitorGroups.Count, displaySettings.Count); i++)
            {
                this.monitorGroups[i].DisplaySetting = displaySettings[i];
            }
            this.InnerSetup(monitorGroups);
        }

        /// <summary>
        /// Path is a format string whose {0} is replaced by 0, 1, 2 and so on, and files are read
        /// until one is missing. Settings are appended without clearing the list. Only the last
        /// attempt decides the result: if file 0 loads and file 1 fails, one setting is added but
        /// false is returned. With no file 0, the method returns false.
        /// </summary>
        public bool LoadDisplaySetting(string path)
        {
            bool loaded = false;
            int index = 0;
            string directory = new FileInfo(path).DirectoryName;
            // The formatted file name serves as the GetFiles search pattern within the directory
            // of the unformatted path.
            while (Directory.GetFiles(directory, new FileInfo(string.Format(path, index)).Name).ToList().Count > 0)
            {
                DisplaySetting displaySetting = new DisplaySetting(50, 50);
                loaded = displaySetting.Load(string.Format(path, index));

                if (loaded)
                {
                    displaySettings.Add(displaySetting);
                }

                index++;
            }

            return loaded;
        }

        /// <summary>
        /// Uses the same {0} index naming as LoadDisplaySetting. Because &amp;&amp; short-circuits,
        /// the first failed save skips every later one. A null or empty list returns true.
        /// </summary>
        public bool SaveDisplaySetting(string path)
        {
            bool saved = true;

            if (displaySettings != null)
            {
                for (int i = 0; i < displaySettings.Count; i++)
                {
                    saved = saved && displaySettings[i].Save(string.Format(path, i));
                }
            }

            return saved;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers that change it change this
        /// control's settings.
        /// </summary>
        public List<DisplaySetting> GetMonitorDisplaySetting()
        {
            return this.displaySettings;
        }

        /// <summary>
        /// Runs only after Setup has supplied providers and at least one setting per provider;
        /// otherwise it shows a message. The dialog edits a clone of the merged setting, so a
        /// cancel leaves editDisplaySetting as the merged setting.
        /// </summary>
        public void EditDisplaySetting(int culture)
        {
            if (dataProviders != null && dataProviders.Count > 0 && displaySettings != null && displaySettings.Count >= dataProviders.Count)
            {
                // Saved so the panel opens on the current group; after OK the panel's choice
                // replaces it and is reapplied once InnerSetup has run.
                int activeGroupNoBak = this.monitor.GetActiveGroupNo();

                editDisplaySetting = DisplaySettingHelper.MergeDisplaySetting(displaySettings);

                DisplaySetting clonedSetting = DisplaySettingHelper.Clone(editDisplaySetting);

                DisplaySettingPanel panel = new DisplaySettingPanel(20, 1000, culture);
                panel.Setup(dataProviders, 
                    clonedSetting, 
                    editDisplaySetting.labelMode, 
                    activeGroupNoBak,
                    true,
                    null);
                
                // The validation delegate always accepts, so any OK applies; ShowDialog returns a
                // nullable bool and only true is acted on.
                bool? dialogRet = new CustomDialog(Application.Current.MainWindow, Resource.IDS_DisplaySetting, true, panel, delegate(object sender)
                {
                    return true;
                })
                {
                    Width = 1105,
                    Height = 530
                }.ShowDialog();

                if (dialogRet.HasValue && dialogRet.Value)
                {
                    activeGroupNoBak = panel.ActiveGroupNo;
                    editDisplaySetting = clonedSetting;                    

                    displaySettings.Clear();
                    // Splits the edited combined setting back into one setting per provider,
                    // replacing the earlier list.
                    for (int i = 0; i < dataProviders.Count; i++)
                    {
                        displaySettings.Add(DisplaySettingHelper.ExtractDisplaySetting(dataProviders[i], editDisplaySetting));
                    }

                    for (int i = 0; i < Math.Min(monitorGroups.Count, displaySettings.Count); i++)
                    {
                        this.monitorGroups[i].DisplaySetting = displaySettings[i];
                    }
                    this.InnerSetup(monitorGroups);

                    this.monitor.SetActiveGroupNo(activeGroupNoBak);
                }
            }
            else
            {
                MessageDialog.ShowMessage(Application.Current.MainWindow, MessageCode.PleaseLoadTrendData);
            }
        }

        /// <summary>
        /// The ratios are static on WSingleGroupMonitorPanel, so they affect every instance. If
        /// either value is zero, both fall back to 1; negative values pass through.
        /// </summary>
        public void SetSplitParam(double trendHeightRatio, double digitalHeightRatio)
        {
            if (trendHeightRatio != 0 && digitalHeightRatio != 0)
            {
                WSingleGroupMonitorPanel.TrendRatio = trendHeightRatio;
                WSingleGroupMonitorPanel.DigitalRatio = digitalHeightRatio;
            }
            else
            {
                WSingleGroupMonitorPanel.TrendRatio = 1;
                WSingleGroupMonitorPanel.DigitalRatio = 1;
            }
        }

        public void GetSplitParam(out double trendHeightRatio, out double digitalHeightRatio)
        {
            trendHeightRatio = WSingleGroupMonitorPanel.TrendRatio;
            digitalHeightRatio = WSingleGroupMonitorPanel.DigitalRatio;
        }

        /// <summary>
        /// The values are stored so later setups and panels use them. The inner monitor is rebuilt
        /// only when providers and settings exist.
        /// </summary>
        public void SetDisplayParam(LabelMode labelMode, int timeMode)
        {
            this.labelMode = labelMode;
            this.timeMode = timeMode;

            if (this.editDisplaySetting != null)
            {
                this.editDisplaySetting.labelMode = labelMode;
                this.editDisplaySetting.timeMode = timeMode;
            }

            if (dataProviders != null && dataProviders.Count > 0 && displaySettings != null && displaySettings.Count > 0)
            {
                for (int i = 0; i < displaySettings.Count; i++)
                {
                    displaySettings[i].labelMode = labelMode;
                    displaySettings[i].timeMode = timeMode;
                }
                // Groups past displaySettings.Count keep their own settings, so they are updated
                // separately here; the other group settings are the same objects as the list
                // entries.
                for (int i = 0; i < monitorGroups.Count; i++)
                {
                    monitorGroups[i].DisplaySetting.labelMode = labelMode;
                    monitorGroups[i].DisplaySetting.timeMode = timeMode;
                }
                this.InnerSetup(monitorGroups);
            }
        }

        public void UpdateData()
        {
            monitor.UpdateData();
        }

        public void StartMonitor()
        {
            monitor.StartMonitor();
        }

        public void StopMonitor()
        {
            monitor.StopMonitor();
        }

        /// <summary>
        /// Each call refreshes the panel with the given alarms and the monitor's current cursor
        /// range. A dialog is opened only when the panel is hidden, so repeated calls reuse the
        /// open window.
        /// </summary>
        public void ShowAlarmList(Window owner, List<AlarmInfo> alarms)
        {
            if (alarmListPanel == null)
            {
                alarmListPanel = new FastAlarmListViewPanel();
                // Picking a time range in the alarm list moves the monitor cursors to it.
                alarmListPanel.SelectionRangeChanged += delegate(object sender, DateTime startTime, DateTime endTime)
                {
                    monitor.UpdateCursor(startTime, endTime);
                };
                alarmListPanel.UpdateAlarmListEvent += delegate (object s, EventArgs e)
                {
                    if (UpdateAlarmListEvent != null) 
                        UpdateAlarmListEvent(s, e);
                };
            }

            DateTime cursorA, cursorB;
            monitor.GetCursor(out cursorA, out cursorB);

            alarmListPanel.Setup(alarms, this.labelMode, this.timeMode);
            alarmListPanel.UpdateSelection(null, cursorA, cursorB);

            if (!alarmListPanel.IsVisible)
            {
                CustomResizableDialog dialog = new CustomResizableDialog(owner, Resource.IDS_AlarmList, false, alarmListPanel)
                {
                    Width = 850,
                    Height = 700
                };
                // With the close button hidden, the dialog is closed through CloseDialog, which
                // UserControl_IsVisibleChanged calls.
                dialog.CloseButtonVisible = System.Windows.Visibility.Collapsed;
                alarmListPanel.Dialog = dialog;

                dialog.Show();
            }
            alarmListPanel.BringToFront();
        }

        /// <summary>
        /// Statistics always cover the monitor's current cursors and active group. When the panel
        /// is hidden, results are computed asynchronously and the dialog opens in the completion
        /// callback; otherwise the visible panel recalculates. The panel is returned before any
        /// async results arrive.
        /// </summary>
        public MultiIntervalStatisticPanel ShowStatistic()
        {
            if (statisticsPanel == null)
            {
                statisticsPanel = new MultiIntervalStatisticPanel();
                // Hooked once, at creation, so a recalculation always reads the cursors as they
                // are at that moment.
                statisticsPanel.ReCalculateEvent += delegate (object sender, EventArgs args)
                {
                    DateTime cursorA, cursorB;
                    monitor.GetCursor(out cursorA, out cursorB);
                    int activeGroupNo = monitor.GetActiveGroupNo();
                    GenerateStatisticAsync(activeGroupNo, cursorA, cursorB, (List<StatisticResult> results) =>
                    {
                        // Unit conversion always follows the first group's setting; with no
                        // setting yet it is off.
                        statisticsPanel.Setup(results, labelMode, timeMode, displaySettings.Count > 0 && displaySettings[0].dimensionAutoConvert);
                    });
                };
            }

            if (!statisticsPanel.IsVisible)
            {
                DateTime cursorA, cursorB;
                monitor.GetCursor(out cursorA, out cursorB);
                int activeGroupNo = monitor.GetActiveGroupNo();
                GenerateStatisticAsync(activeGroupNo, cursorA, cursorB, (List<StatisticResult> results) =>
                {
                    // The width grows with the number of valid results; for example, 2 valid
                    // results give 570 * 2 = 1140.
                    CustomResizableDialog dialog = new CustomResizableDialog(Application.Current.MainWindow, Resource.IDS_Statistic, false, statisticsPanel)
                    {
                        Width = 570 * MultiIntervalStatisticPanel.CalcValidResultNum(results),
                        Height = 400
                    };
                    dialog.CloseButtonVisible = System.Windows.Visibility.Collapsed;
                    statisticsPanel.Dialog = dialog;
                    dialog.Show();

                    statisticsPanel.Setup(results, labelMode, timeMode, displaySettings.Count > 0 && displaySettings[0].dimensionAutoConvert);
                });
            }
            else
            {
                statisticsPanel.Calculate();
            }
            statisticsPanel.BringToFront();
            return statisticsPanel;
        }

        public void AddMark(int monitorGroupNo, long dataNo, long groupMask, string mark)
        {
            // The extra true argument is passed for every mark added through this control.
            monitor.AddMark(monitorGroupNo, dataNo, groupMask, mark, true);
        }

        public void DeleteMark(int monitorGroupNo, int groupNo, long start, long end)
        {
            monitor.DeleteMark(monitorGroupNo, groupNo, start, end);
        }

        public void UpdateMark(int monitorGroupNo, MarkBase mark, long dataNo, string param)
        {
            monitor.UpdateMark(monitorGroupNo, mark, dataNo, param);
        }

        void OnDataListSelectionRangeChanged(object sender, DateTime start, DateTime end)
        {

        }

        void OnAlarmListSelectionRangeChanged(object sender, DateTime start, DateTime end)
        {

        }

        /// <summary>
        /// The local monitor shadows the field and is the interval panel that raised the event.
        /// Cursor data numbers are turned into times by that panel and sent to the data list along
        /// with its group number. Other senders are ignored.
        /// </summary>
        void OnMonitorCursorChanged(object sender, long cursorA, long cursorB)
        {
            WSingleIntervalMonitorPanel monitor = sender as WSingleIntervalMonitorPanel;
            if (monitor != null)
            {
                DateTime dataATime = monitor.GetCursorTime(cursorA);
                DateTime dataBTime = monitor.GetCursorTime(cursorB);

                if (dataListPanel != null)
                {
                    dataListPanel.UpdateSelection(dataATime, dataBTime, monitor.GroupNo);
                }
            }
        }

        void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The auxiliary dialogs are modeless, so hiding this control would otherwise leave
            // them open.
            if (!this.IsVisible)
            {
                if (this.alarmListPanel != null)
                {
                    this.alarmListPanel.CloseDialog();
                }
                if (this.dataListPanel != null)
                {
                    this.dataListPanel.CloseDialog();
                }
                if (this.statisticsPanel != null)
                {
                    this.statisticsPanel.CloseDialog();
                }
            }
        }

        /// <summary>
        /// Cursors are reset before the groups go to the monitor, and IsLvrt is copied after the
        /// monitor's Setup.
        /// </summary>
        void InnerSetup(List<SMonitorGroupInfo> monitorGroups)
        {
            this.ClearCursor();
            monitor.Setup(monitorGroups);

            this.monitor.IsLvrt = this.IsLvrt;
        }

        /// <summary>
        /// Sets both cursors to -1 on every group of every monitor group's setting. It needs
        /// monitorGroups and each of their DisplaySetting objects to be non-null.
        /// </summary>
        void ClearCursor()
        {
            foreach (var monitorGroup in monitorGroups)
            {
                foreach (var group in monitorGroup.DisplaySetting.groups)
                {
                    group.cursorA = -1;
                    group.cursorB = -1;
                }
            }
        }

        /// <summary>
        /// Returns true when no group has use set, including for an empty groups array.
        /// </summary>
        static bool IsDisplaySettingEmpty(DisplaySetting setting)
        {
            GroupSetting group = null;
            for (int i = 0; i < setting.groups.Length; i++)
            {
                if (setting.groups[i].use)
                {
                    group = setting.groups[i];
                    break;
                }
            }

            return group == null;
        }

        /// <summary>
        /// Pushes the settings to the monitor without going through InnerSetup, so cursors are not
        /// cleared.
        /// </summary>
        private void UpdateDisplaySetting()
        {
            if (this.displaySettings != null)
            {
                monitor.UpdateDisplaySetting(this.displaySettings);
            }
        }

        /// <summary>
        /// A selection of more than 50000 tag values shows a progress indicator; for example, 8
        /// tags over 10000 data numbers give about 80000, so progress is shown. The indicator is
        /// the main window, and only if that window implements IBusyIndicator. The completion
        /// callback receives the result list produced by the work.
        /// </summary>
        void GenerateStatisticAsync(int groupNo, DateTime cursorA, DateTime cursorB, Action<List<StatisticResult>> postAction)
        {
            string tipFormat = Resource.IDS_GeneratingStatistics;

            BackgroundWorker worker = new BackgroundWorker();

            IBusyIndicator busyIndicator = null;
            // The total is summed over all providers with CalcSelectedDataNum, so the threshold
            // applies to the whole selection.
            if (CalcSelectedDataNum(cursorA, cursorB) > 50000)
            {
                busyIndicator = Application.Current.MainWindow as IBusyIndicator;

                // ReportProgress throws unless this flag is true; it is set here whenever a
                // progress callback might be passed.
                worker.WorkerReportsProgress = true;
            }
            else
            {
                worker.WorkerReportsProgress = false;
            }

            worker.DoWork += delegate (object s, DoWorkEventArgs args)
            {
                List<StatisticResult> results = new List<StatisticResult>();
                if (busyIndicator != null)
                {
                    // Worker progress is forwarded only when an indicator exists to display it.
                    this.GenerateStatisticSync(groupNo, cursorA, cursorB, out results, worker.ReportProgress);
                }
                else
                {
                    this.GenerateStatisticSync(groupNo, cursorA, cursorB, out results, null);
                }
                args.Result = results;
            };
            worker.ProgressChanged += delegate (object sender, ProgressChangedEventArgs args)
            {
                if (busyIndicator != null)
                {
                    busyIndicator.UpdateProgressIndicator(args.ProgressPercentage);
                }
            };
            worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs args)
            {
                if (postAction != null)
                {
                    if (busyIndicator != null)
                    {
                        busyIndicator.HideProgressIndicator();
                    }
                    List<StatisticResult> results = args.Result as List<StatisticResult>;
                    postAction(results);
                }
            };

            if (busyIndicator != null)
            {
                // Shown before the work starts, so the indicator appears ahead of any progress
                // update.
                busyIndicator.ShowProgressIndicator(tipFormat);
            }

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread and produces one result per monitor group, in group order.
        /// Cursors are swapped so that cursorA is never later than cursorB. Each group converts
        /// both times to its own provider's data numbers. A null monitorGroups yields an empty
        /// list.
        /// </summary>
        void GenerateStatisticSync(int groupNo, DateTime cursorA, DateTime cursorB, out List<StatisticResult> statisticResults, Action<int> reportProgress)
        {
            statisticResults = new List<StatisticResult>();

            if (cursorA > cursorB)
            {
                DateTime temp = cursorA;
                cursorA = cursorB;
                cursorB = temp;
            }

            // The processed count is shared by ref across all groups and measured against the
            // total for every provider, so progress runs once over the whole job instead of
            // restarting per group.
            long dataNoProcessed = 0;
            long dataNoTotal = CalcSelectedDataNum(cursorA, cursorB);

            if (monitorGroups != null)
            {
                for (int i = 0; i < monitorGroups.Count; i++)
                {
                    long dataA = monitorGroups[i].DataProvider.GetDataNo(cursorA);
                    long dataB = monitorGroups[i].DataProvider.GetDataNo(cursorB);

                    DataStatistics statistics = new DataStatistics();
                    statistics.Setup(monitorGroups[i].MonitorGroupNo, monitorGroups[i].DataProvider, groupNo, monitorGroups[i].DisplaySetting);
                    statisticResults.Add(statistics.GenerateStatisticResult(dataA, dataB, ref dataNoProcessed, dataNoTotal, reportProgress));
                }
            }
        }

        /// <summary>
        /// Counts tag values between the cursors, inclusive at both ends; for example 8 tags over
        /// data numbers 100 to 199 give 8 * 100 = 800, in either cursor order.
        /// </summary>
        long CalcSelectedDataNum(DateTime cursorA, DateTime cursorB)
        {
            long sum = 0;
            if (this.dataProviders != null)
            {
                for (int i = 0; i < this.dataProviders.Count; i++)
                {
                    // Null providers are skipped and add nothing to the count.
                    if (this.dataProviders[i] != null)
                    {
                        long dataA = dataProviders[i].GetDataNo(cursorA);
                        long dataB = dataProviders[i].GetDataNo(cursorB);
                        sum += dataProviders[i].TagNum * (Math.Abs(dataB - dataA) + 1);
                    }
                }
            }

            return sum;
        }

        /// <summary>
        /// Copies the three fields into a new SMonitorGroupInfo; the DisplaySetting object is
        /// shared, not duplicated.
        /// </summary>
        SMonitorGroupInfo ConvertMonitorGroupInfo(MonitorGroupInfo info)
        {
            return new SMonitorGroupInfo { 
                DataProvider = info.DataProvider,
                DisplaySetting = info.DisplaySetting,
                MonitorGroupNo = info.MonitorGroupNo 
            };
        }

        /// <summary>
        /// Returns the setting of the first group whose MonitorGroupNo matches, or null when none
        /// matches.
        /// </summary>
        DisplaySetting GetDisplaySettingByMonitorGroupNo(int monitorGroupNo)
        {
            DisplaySetting displaySetting = null;

            var groups = monitorGroups.Where(i => i.MonitorGroupNo == monitorGroupNo);
            // Where never returns null, so this check always passes; a missing group shows up only
            // as a null from FirstOrDefault.
            if(groups != null)
            {
                SMonitorGroupInfo group = groups.ToList().FirstOrDefault();
                if (group != null)
                {
                    displaySetting = group.DisplaySetting;
                }
            }
            return displaySetting;
        }
    }
}
