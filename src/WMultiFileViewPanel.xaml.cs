/*
 * Shows one or more opened data files in a trend monitor and passes file, display, mark, export,
 * print and report requests to a FileViewDataModel. When the model raises OnDataProviderReady, the
 * constructor's handler reapplies the stored label and time mode, rebuilds the monitor groups,
 * restores the remembered active group and sets up the statistic marks. Mark and setting events
 * from the monitor are raised again through public delegate fields so the host can act on them.
 * The data list, alarm list and statistics windows are created on first use, kept in fields, and
 * kept in step with the monitor cursor in both directions. Image exports render the control to an
 * in-memory PNG and then paint the monitor's own image over it at a fixed offset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using MelviRix.Data.Core;
using MelviRix.Graph.Trend;
using MelviRix.Log;
using MelviRix.Message;
using MelviRix.Report;
using MelviRix.Report.Core;
using MelviRix.WPF.Controls.Monitor;
using MelviRix.Math;

namespace MelviRix.Monitor
{
    public partial class WMultiFileViewPanel : UserControl
    {
        /// <summary>
        /// Backing field for IsVRT, mirrored into monitor.IsLvrt. It is separate from the model's
        /// IsVRT, which SetLvrt sets from the non-demo flag only.
        /// </summary>
        private bool islvrt;
        private FileViewDataModel dataModel;

        /// <summary>
        /// Read only inside the data-provider-ready handler, so a change takes effect the next time
        /// the model becomes ready.
        /// </summary>
        public bool ShowDataBlockView { get; set; }
        /// <summary>
        /// Stored by SetDisplayParam so the ready handler can apply the same time mode again after
        /// a file is reopened.
        /// </summary>
        private int timeMode;

        /// <summary>
        /// A value of -1 means there is no group to restore. OpenDataFile stores the monitor's
        /// active group here when the path being opened is already among the current files.
        /// </summary>
        private int activeGroupNo = -1;
        private LabelMode labelMode = LabelMode.Comment;

        /// <summary>
        /// These are public delegate fields, not events. The constructor forwards monitor events
        /// into them. Only DetailSettingEvent replaces the sender with this control and passes null
        /// args.
        /// </summary>
        public EventHandler DetailSettingEvent;
        public AppendMarkEventHandler AppendMarkEvent;
        public DeleteMarkEventHandler DeleteMarkEvent;
        public UpdateMarkEventHandler UpdateMarkEvent;

        public string SoftwareName { get; set; }

        public string SoftwareVersionNo { get; set; }

        /// <summary>
        /// 当前文件目录
        /// </summary>
        public List<string> CurrentFilePaths
        {
            get
            {
                // Never returns an empty list. When no file is open it returns a one-element list
                // holding an empty string, so Count is at least 1 for every caller, including
                // CloseDataFile and Print.
                if (dataModel.CurrentFiles != null
                    && dataModel.CurrentFiles.Count > 0)
                {
                    // Returns the model's own list object, not a copy.
                    return dataModel.CurrentFiles;
                }

                return new List<string> { "" };
            }
        }

        // 报警工具栏是否显示
        public bool ShowAlarmTool
        {
            get { return monitor.ShowAlarmTool; }
            set
            {
                // Raises the change notification on the monitor so that bindings on the alarm
                // toolbar visibility pick up the new value.
                monitor.ShowAlarmTool = value;
                monitor.OnPropertyChanged("AlarmToolVisibility");
            }
        }

        // 标记工具栏是否显示
        public bool ShowMarkTool
        {
            get { return monitor.ShowMarkTool; }
            set
            {
                // One flag drives two notifications, because both the normal mark toolbar and the
                // LVRT mark toolbar visibility depend on it.
                monitor.ShowMarkTool = value;
                monitor.OnPropertyChanged("MarkToolVisibility");
                monitor.OnPropertyChanged("LVRTMarkToolVisibility");
            }
        }

        public bool IsVRT
        {
            get { return islvrt; }
            set
            {
                // Updates this control and the monitor only. The model's own flag is set
                // separately in SetLvrt.
                islvrt = value;
                monitor.IsLvrt = value;
            }
        }


        public WMultiFileViewPanel()
        {
            this.InitializeComponent();

            // These defaults are written into CSV exports through ExportCSV. A host may replace
            // them before exporting.
            SoftwareName = "Software";
            SoftwareVersionNo = "R3.02.01";

            // The monitor starts in history mode with the alarm and mark toolbars hidden. The
            // ShowAlarmTool and ShowMarkTool setters turn them back on.
            this.monitor.ShowAlarmTool = false;
            this.monitor.ShowMarkTool = false;
            this.monitor.IsHistoryMode = true;
            this.monitor.ShowDetailSettingTool = true;

            this.dataModel = new FileViewDataModel();

            // Order matters here. View parameters go into the model before Setup so the groups are
            // built with the current label and time mode. The active group is restored only after
            // Setup, because Setup replaces the groups.
            this.dataModel.OnDataProviderReady += delegate (object sender, EventArgs args)
            {
                this.dataModel.SetViewParam(this.labelMode, this.timeMode);
                monitor.Setup(this.dataModel.GetMonitorGroups());
                monitor.ShowDataBlockView(this.ShowDataBlockView);
                monitor.UpdateData();

                // The method-group delegate is bound to the LvrtSetting object that exists at this
                // moment.
                monitor.LVRTRatedValueGetter = dataModel.LvrtSetting.GetRatedValue;

                if (this.activeGroupNo >= 0)
                {
                    this.monitor.SetActiveGroupNo(this.activeGroupNo);
                }

                // Whether the X axis is auto-scaled is decided by the first file's display setting
                // alone.
                if (this.dataModel.GetDisplaySetting(0).autoX)
                {
                    monitor.AutoScaleX();
                }

                // Statistic mark channels come only from the first data provider's tags. The
                // model's reference channel numbers are then refreshed against them.
                StatisticMarkManager.SetupChannel(this.dataModel.GetDataProvider(0).Tags);
                dataModel.UpdateStatisticMarkRefChNo();
            };

            this.monitor.DetailSettingEvent += delegate(object sender, EventArgs args)
            {
                if (this.DetailSettingEvent != null)
                {
                    this.DetailSettingEvent(this, null);
                }
            };

            monitor.CursorChangedEventHandler += delegate(object sender, long cursorA, long cursorB)
            {
                this.OnMonitorCursorChanged(sender, cursorA, cursorB);
            };

            this.monitor.AppendMarkEvent += delegate (object sender, int monitorGroupNo, long dataNo, long groupMask, string mark)
            {
                if (this.AppendMarkEvent != null)
                {
                    this.AppendMarkEvent(sender, monitorGroupNo, dataNo, groupMask, mark);
                }
            };

            this.monitor.DeleteMarkEvent += delegate(object sender, int monitorGroupNo, int dataNo, long startNo, long endNo)
            {
                if (this.DeleteMarkEvent != null)
                {
                    this.DeleteMarkEvent(sender, monitorGroupNo, dataNo, startNo, endNo);
                }
            };

            this.monitor.UpdateMarkEvent += delegate(object sender, int monitorGroupNo, MarkBase mark, long dataNo, string param)
            {
                if (this.UpdateMarkEvent != null)
                {
                    this.UpdateMarkEvent(sender, monitorGroupNo, mark, dataNo, param);
                }

            };

            // Keeps the data list on the same group as the monitor. The field is null until
            // ShowDataList runs and again after CloseDataFile.
            this.monitor.SelectedGroupChanged += delegate (object sender, int groupIndex)
            {
                if (this.dataListViewPanel != null)
                {
                    this.dataListViewPanel.ChangeGroup(groupIndex);
                }
            };

            this.monitor.MarkValueChanged += delegate (object sender, EventArgs args)
            {
                // The monitor passes a boxed int as the sender for this event. Any other sender
                // type makes the cast throw InvalidCastException.
                this.dataModel.UpdateStatisticMark((int)sender);
            };

            // Only LVRT statistics marks open the mark settings dialog. The modal dialog is queued
            // at ContextIdle, so it opens after the monitor's current callback and input handling
            // finish rather than inside them.
            this.monitor.MarkActivated = (s, ev) =>
            {
                if (s is MarkLVRTStatistics)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.EditMarkSetting();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                }
            };

            this.monitor.MarkDeleted = (s, ev) =>
            {
                // Removes the mark whose start and end both equal the mark's DataNo, in monitor
                // group 0 and group 0. The cast throws if the sender is not a MarkLVRTStatistics.
                this.DeleteMark(0, 0, 0, ((MarkLVRTStatistics)s).DataNo);
            };
        }

        public ErrorCode OpenDataFile(string fullPath, bool activeMode, bool openAll)
        {
            this.CloseDataFile();

            // Reopening a path that is already loaded remembers the monitor's active group, so the
            // ready handler can select it again after the reload. Any other path resets the value
            // to -1 and the monitor keeps its default.
            if (this.CurrentFilePaths.Contains(fullPath))
            {
                activeGroupNo = this.monitor.GetActiveGroupNo();
            }
            else
            {
                activeGroupNo = -1;
            }

            // The tag selection panel is reset only on success. The model's error code is returned
            // unchanged in every case.
            var result = this.dataModel.OpenDataFile(fullPath, activeMode, openAll);

            if (result == ErrorCode.SUCCESS)
            {
                TagSelectMethods.ResetSelectPanel();
            }

            return result;
        }

        /// <summary>
        /// Closes the files and asks the model to reopen them. activeGroupNo is left as it is, so
        /// the ready handler restores whatever value it last held.
        /// </summary>
        public ErrorCode UpdateDataFile()
        {
            this.CloseDataFile();

            return dataModel.UpdateOpenedFiles();
        }

        public void CloseDataFile()
        {
            if (this.CurrentFilePaths.Count > 0)
            {
                this.dataModel.CloseDataFile();
            }
            
            // Dropping these references makes the next ShowDataList or ShowAlarmList build fresh
            // panels. Dialogs that are already shown are not closed here.
            this.dataListViewPanel = null;
            this.alarmListViewPanel = null;
        }

        /// <summary>
        /// The values are stored so the ready handler can reapply them after a reopen. They are
        /// then pushed to the monitor and any open side windows.
        /// </summary>
        public void SetDisplayParam(LabelMode labelMode, int timeMode)
        {
            this.labelMode = labelMode;
            this.timeMode = timeMode;

            this.dataModel.SetViewParam(labelMode, timeMode);

            UpdateDisplaySetting();
        }

        public void EditDisplaySetting(int culture, SelectTagEventHandler selectTagFunc = null)
        {
            var dataProviders = this.dataModel.GetDataProviders();

            if (dataProviders != null)
            {
                // The dialog reads the active group number and may then change it.
                int activeGroupNoBak = this.monitor.GetActiveGroupNo();
                // The dialog edits one combined setting built from all files. The clone means a
                // cancelled dialog leaves the model's settings untouched.
                var clonedSetting = DisplaySettingHelper.Clone(MergeDisplaySetting(this.dataModel.GetDisplaySettings()));

                DisplaySettingPanel panel = new DisplaySettingPanel(20, 1000, culture);
                panel.Setup(dataProviders, clonedSetting, clonedSetting.labelMode, activeGroupNoBak, isMulti: true, selectTagFunc: selectTagFunc);

                var dlg = new CustomWindow.CustomDialog(System.Windows.Application.Current.MainWindow, Resource.IDS_DisplaySetting, true, panel, (sender) => true) { Width = 1105d, Height = 530d };
                bool? result = dlg.ShowDialog();
                // On OK, the combined setting is split back into one setting per data provider, in
                // provider order. The monitor is then rebuilt and the chosen group set after
                // Setup. On cancel nothing changes, including the active group.
                if (result == true)
                {
                    activeGroupNoBak = panel.ActiveGroupNo;

                    var settings = new List<DisplaySetting>();
                    for (int n = 0; n < dataProviders.Count; n++)
                    {
                        DisplaySetting setting = DisplaySettingHelper.ExtractDisplaySetting(dataProviders[n], clonedSetting);
                        settings.Add(setting);
                    }

                    this.dataModel.UpdateDisplaySetting(settings);

                    this.monitor.Setup(this.dataModel.GetMonitorGroups());
                    monitor.SetActiveGroupNo(activeGroupNoBak);
                }
            }
        }

        public void GetActiveGroupCursor(out DateTime cursorA, out DateTime cursorB)
        {
            this.monitor.GetCursor(out cursorA, out cursorB);
        }

        #region Export

        public void ExportCSV(string fullPath, bool exportAlarm, int groupNo, DateTime start, DateTime end)
        {
            // Orders the range so start is not after end. For example, start 10:05 and end 10:00
            // become 10:00 to 10:05.
            var swap = start;
            if (start > end)
            {
                start = end;
                end = swap;
            }

            this.dataModel.ExportCSV(fullPath, true, exportAlarm, this.SoftwareName,
                this.SoftwareVersionNo, groupNo, start, end);
        }

        #endregion

        /// <summary>
        /// Returns true whenever no exception is thrown, including when the monitor returns no
        /// image and no file is written. Exceptions are logged and give false.
        /// </summary>
        public bool ExportBmp(string fullPath)
        {
            bool result = false;

            try
            {
                // The size is truncated to whole pixels at 96 dpi, with 5 extra rows below. For
                // example, an ActualWidth of 800.6 gives a width of 800.
                var bmp = new RenderTargetBitmap((int)this.ActualWidth, (int)this.ActualHeight + 5, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                bmp.Render(this);

                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));

                // The GDI+ image made from the stream needs that stream open for its whole
                // lifetime. For that reason screenImg is created, drawn on and saved inside this
                // using block.
                using (Stream st = new MemoryStream())
                {
                    encoder.Save(st);
                    st.Position = 0;

                    System.Drawing.Image graph = this.monitor.GetImage();
                    if (graph != null)
                    {
                        using (var screenImg = System.Drawing.Image.FromStream(st))
                        {
                            using (var g = Graphics.FromImage(screenImg))
                            {
                                // The monitor's image is painted over the rendered control 45
                                // pixels down from the top.
                                g.DrawImage(graph, 0, 45);
                            }

                            screenImg.Save(fullPath);
                        }
                    }
                }
                result = true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
            }

            return result;
        }

        /// <summary>
        /// Same flow as ExportBmp, but the overlay comes from monitor.PrintToImage. Nothing is
        /// rendered into bmp here, so the base PNG is an all-transparent canvas the size of the
        /// control.
        /// </summary>
        public bool PrintToImage(string fullPath)
        {
            bool result = false;

            try
            {
                var bmp = new RenderTargetBitmap((int) this.ActualWidth, (int) this.ActualHeight + 5, 96, 96,
                    System.Windows.Media.PixelFormats.Pbgra32);

                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));

                using (Stream st = new MemoryStream())
                {
                    encoder.Save(st);
                    st.Position = 0;

                    System.Drawing.Image graph = this.monitor.PrintToImage();
                    if (graph != null)
                    {
                        using (var screenImg = System.Drawing.Image.FromStream(st))
                        {
                            using (var g = Graphics.FromImage(screenImg))
                            {
                                g.DrawImage(graph, 0, 45);
                            }

                            screenImg.Save(fullPath);
                        }
                    }
                }
                result = true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
            }

            return result;
        }

        /// <summary>
        /// Renders the control and overlays the monitor's range image at (3, 46). Like the other
        /// exports, it returns true whenever no exception is thrown.
        /// </summary>
        public bool PrintToRangeImage(string fullPath)
        {
            bool result = false;

            try
            {
                var bmp = new RenderTargetBitmap((int) this.ActualWidth, (int) this.ActualHeight + 5, 96, 96,
                    System.Windows.Media.PixelFormats.Pbgra32);
                bmp.Render(this);

                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));

                using (Stream st = new MemoryStream())
                {
                    encoder.Save(st);
                    st.Position = 0;

                    System.Drawing.Image graph = this.monitor.PrintToRangeImage();
                    if (graph != null)
                    {
                        using (var screenImg = System.Drawing.Image.FromStream(st))
                        {
                            using (var g = Graphics.FromImage(screenImg))
                            {
                                g.DrawImage(graph, 3, 46);
                            }
                            
                            screenImg.Save(fullPath);
                        }
                    }
                }
                result = true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
            }

            return result;
        }

        public void PrePrint(PrintSetting ps)
        {
            this.monitor.PrePrint(ps);
        }

        public bool Print(PrintSetting ps, List<StatisticDataModel> statisticData, System.Drawing.Printing.PageSettings pages, System.Drawing.Graphics gr)
        {
            // Adds the current file paths and the model's device serial number to the print call.
            // When no file is open, the paths list holds a single empty string.
            return this.monitor.Print(ps, statisticData, pages, gr, this.CurrentFilePaths, this.GetFileDeviceSerialNo());
        }

        public void PostPrint()
        {
            this.monitor.PostPrint();
        }

        public void ExportTrendBmp(string fullPath)
        {
            // Any exception from the save reaches the caller. MakeReport and MakeLVRTReport call
            // this without catching it.
            this.monitor.GetTrendImage().Save(fullPath);
        }

        #region Data list

        /// <summary>
        /// Created once by ShowDataList and reused afterwards. CloseDataFile sets it back to null.
        /// </summary>
        private MultiIntervalDataListViewPanel dataListViewPanel;

        public void ShowDataList()
        {
            // The selection and group handlers are attached only when the panel is created, so
            // repeated calls do not stack duplicate handlers. They move the monitor's cursor and
            // group when the list changes them.
            if (this.dataListViewPanel == null)
            {
                dataListViewPanel = new MultiIntervalDataListViewPanel();
                dataListViewPanel.SelectionRangeChanged += (sender, start, end) =>
                {
                    this.monitor.UpdateCursor(start, end);
                };

                dataListViewPanel.SelectedGroupChanged += (sender, groupIndex) =>
                {
                    this.monitor.ChangeGroup(groupIndex);
                };
            }

            // Setup and a new dialog happen only when the window is not showing. An open window
            // just gets a fresh selection and is brought to the front.
            if (!this.dataListViewPanel.IsVisible)
            {
                this.dataListViewPanel.Setup(this.dataModel.GetMonitorGroups(), this.monitor.GetActiveGroupNo());

                var dlg =
                    new CustomWindow.CustomResizableDialog(System.Windows.Application.Current.MainWindow, Resource.IDS_DataList, false,
                        this.dataListViewPanel) { Width = 1000d, Height = 700d };
                dlg.CloseButtonVisible = Visibility.Collapsed;
                this.dataListViewPanel.Dialog = dlg;
                dlg.Show();
            }

            // The selection is always refreshed from the monitor's current cursors, whether the
            // window was just opened or was already open.
            DateTime cursorA;
            DateTime cursorB;
            this.monitor.GetCursor(out cursorA, out cursorB);
            this.dataListViewPanel.UpdateSelection(null, cursorA, cursorB);

            this.dataListViewPanel.BringToFront();
        }

        #endregion

        #region Alarm list

        private FastAlarmListViewPanel alarmListViewPanel;

        public void ShowAlarmList()
        {
            // Created once and reused. Its selection changes move the monitor cursor, and its
            // refresh control is hidden.
            if (this.alarmListViewPanel == null)
            {
                this.alarmListViewPanel = new FastAlarmListViewPanel();
                alarmListViewPanel.RefreshVisible = false;
                this.alarmListViewPanel.SelectionRangeChanged += (sender, start, end) =>
                {
                    this.monitor.UpdateCursor(start, end);
                };
            }

            // The cursors are read before any loading starts, so the deferred callback uses the
            // positions as they were when the list was requested.
            DateTime cursorA, cursorB;
            this.monitor.GetCursor(out cursorA, out cursorB);

            if (!this.alarmListViewPanel.IsVisible)
            {
                // Alarms are loaded on demand. If the model has none yet, the setup and the dialog
                // run in the LoadAlarms callback; otherwise the same steps run directly.
                if (this.dataModel.GetAlarms() == null)
                {
                    this.dataModel.LoadAlarms(
                        () =>
                            {
                                this.alarmListViewPanel.Setup(this.dataModel.GetAlarms(), this.dataModel.GetLabelMode(),
                                    this.dataModel.GetTimeMode());

                                alarmListViewPanel.UpdateSelection(null, cursorA, cursorB);

                                var dlg =
                                    new CustomWindow.CustomResizableDialog(System.Windows.Application.Current.MainWindow,
                                        Resource.IDS_AlarmList, false, this.alarmListViewPanel)
                                    {Width = 850d, Height = 700d};
                                dlg.CloseButtonVisible = Visibility.Collapsed;
                                this.alarmListViewPanel.Dialog = dlg;
                                dlg.Show();
                            }
                        );
                }
                else
                {
                    this.alarmListViewPanel.Setup(this.dataModel.GetAlarms(), this.dataModel.GetLabelMode(),
                        this.dataModel.GetTimeMode());

                    alarmListViewPanel.UpdateSelection(null, cursorA, cursorB);

                    var dlg =
                        new CustomWindow.CustomResizableDialog(System.Windows.Application.Current.MainWindow, Resource.IDS_AlarmList,
                            false, this.alarmListViewPanel) {Width = 850d, Height = 700d};
                    dlg.CloseButtonVisible = Visibility.Collapsed;
                    this.alarmListViewPanel.Dialog = dlg;
                    dlg.Show();
                }
            }

            // Called as soon as LoadAlarms returns, regardless of whether the alarm dialog has
            // been shown yet.
            this.alarmListViewPanel.BringToFront();
        }

        #endregion

        public event EventHandler CloseDialog;
        #region Statistics

        /// <summary>
        /// Unlike the list panels, this field is not cleared by CloseDataFile, so the same panel
        /// survives a reopen.
        /// </summary>
        private MultiIntervalStatisticPanel statisticsPanel;

        public MultiIntervalStatisticPanel ShowStatistic(bool isLvrt=false)
        {
            // Captured when this method runs, including into the recalculation handler created the
            // first time. Both callbacks keep using that same list, so dimension conversion is
            // always taken from its first entry, and is off when it is empty.
            var settings = this.dataModel.GetDisplaySettings();
            // The panel is created only once, so the isLvrt argument takes effect on the first
            // call alone. Later calls cannot change isShowPercent95.
            if (this.statisticsPanel == null)
            {
                this.statisticsPanel = new MultiIntervalStatisticPanel();
                if (isLvrt)
                {
                    statisticsPanel.isShowPercent95 = true;
                }

                // The handler reads the cursors and the active group each time a recalculation is
                // requested, not when the handler is created.
                this.statisticsPanel.ReCalculateEvent += (sender, args) =>
                {
                    DateTime cursorA, cursorB;
                    this.monitor.GetCursor(out cursorA, out cursorB);
                    var groupNo = this.monitor.GetActiveGroupNo();

                    this.dataModel.GenerateStatistic(groupNo, cursorA, cursorB, (results) =>
                    {
                        this.statisticsPanel.Setup(results, this.dataModel.GetLabelMode(), this.dataModel.GetTimeMode(), settings.Count > 0 && settings[0].dimensionAutoConvert);
                    });
                };
            }
            // When the window is hidden, statistics are generated first and the dialog is built in
            // the callback. When it is visible, the panel recalculates itself.
            if (!this.statisticsPanel.IsVisible)
            {
                DateTime cursorA;
                DateTime cursorB;
                this.monitor.GetCursor(out cursorA, out cursorB);
                var groupNo = this.monitor.GetActiveGroupNo();

                this.dataModel.GenerateStatistic(groupNo, cursorA, cursorB, (results) =>
                {
                    // The width grows by 575 pixels per valid result. For example, 2 valid results
                    // give a dialog 1150 pixels wide.
                    var dlg = new CustomWindow.CustomResizableDialog(System.Windows.Application.Current.MainWindow,
                        Resource.IDS_Statistic, false, this.statisticsPanel) { Width = 575 * MultiIntervalStatisticPanel.CalcValidResultNum(results), Height = 400d };
                    dlg.CloseButtonVisible = Visibility.Collapsed;
                    this.statisticsPanel.Dialog = dlg;
                    // IsClosed follows the dialog's lifetime. It is cleared before Show and set
                    // again when the dialog closes.
                    this.statisticsPanel.IsClosed = false;
                    dlg.Closed += (sender, e) =>
                    {
                        this.statisticsPanel.IsClosed = true;
                    };
                    dlg.Show();

                    this.statisticsPanel.Setup(results, this.dataModel.GetLabelMode(), this.dataModel.GetTimeMode(), settings.Count > 0 && settings[0].dimensionAutoConvert);
                });
            }
            else
            {
                this.statisticsPanel.Calculate();
            }

            this.statisticsPanel.BringToFront();

            return this.statisticsPanel;
        }

        #endregion

        public string GetFileDeviceSerialNo()
        {
            return this.dataModel.GetFileDeviceSerialNo();
        }

        public List<SMonitorGroupInfo> GetMonitorGroupInfos()
        {
            return this.dataModel.GetMonitorGroups();
        }

        #region Report

        public bool MakeReport(ReportSetting setting, CultureInfo culture)
        {
            // Writes trend.png into the report's resource directory, replacing any file with that
            // name, before the model builds the report.
            string trendFileName = "trend.png";
            this.ExportTrendBmp(System.IO.Path.Combine(setting.ResourceDictionary, trendFileName));

            DateTime cursorA, cursorB;
            this.monitor.GetCursor(out cursorA, out cursorB);

            // Tells the model whether the statistics window is currently on screen, so the report
            // can include or leave out statistics to match.
            bool isStatisticVisible = false;
            if (this.statisticsPanel != null && this.statisticsPanel.IsVisible)
            {
                isStatisticVisible = true;
            }

            return this.dataModel.MakeReport(setting, this.monitor.GetActiveGroupNo(), cursorA, cursorB,
                this.monitor.IsMinized(), isStatisticVisible, culture);
        }
        #endregion

        #region Mark Operation

        public int GetActiveGroupNo()
        {
            return this.monitor.GetActiveGroupNo();
        }

        public void AddMark(int monitorGroupNo, long dataNo, long groupMask, string mark)
        {
            // Forwards to the monitor with the last argument fixed to true.
            this.monitor.AddMark(monitorGroupNo, dataNo, groupMask, mark, true);
        }
        public void DeleteMark(int monitorGroupNo, int groupNo, long start, long end)
        {
            // Also called by the MarkDeleted handler with zeros for both group numbers.
            this.monitor.DeleteMark(monitorGroupNo, groupNo, start, end);
        }

        public void UpdateMark(int monitorGroupNo, MarkBase mark, long dataNo, string param)
        {
            this.monitor.UpdateMark(monitorGroupNo, mark, dataNo, param);
        }
        #endregion

        public void EditMathSetting()
        {
            var panel = new MathTagInfoSettingPanel();
            panel.GetCursorEvent += this.monitor.GetCursor;

            long cA, cB;
            this.monitor.GetCursor(out cA, out cB);
            // Orders the cursors so cA is not after cB. For example, 500 and 120 become 120 and
            // 500 before they are passed on as the range.
            if (cA > cB)
            {
                var sw = cA;
                cA = cB;
                cB = sw;
            }

            // UpdateLVRTMark is handed to the model as the callback that moves the T1 and T2
            // marks. Wave math values are refreshed once ShowMathSettingPanel returns.
            this.dataModel.ShowMathSettingPanel(panel, cA, cB, this.UpdateLVRTMark);

            this.monitor.UpdateWaveMathValue();
        }

        public void EditMarkSetting()
        {
            var panel = new StatisticMarkSettingPanel(this.dataModel.GetStatisticMarkMgr());

            var dlg = new CustomWindow.CustomDialog(System.Windows.Application.Current.MainWindow, "标注设定", true, panel, (result) => true)
            { Width = 830d, Height = 630d };

            // On OK the marks are saved to the model's setting file and the statistic marks are
            // rebuilt. The monitor groups and data are then rebuilt so the new marks are drawn.
            if (dlg.ShowDialog().Value)
            {
                this.dataModel.GetStatisticMarkMgr().Save(this.dataModel.MakeMarkSettingFilePath());
                this.dataModel.ConstructStatisticMark();
                this.monitor.Setup(this.dataModel.GetMonitorGroups());
                this.monitor.UpdateData();
            }
        }

        public void ClearMathCacheFile()
        {
            this.dataModel.ClearMathCacheFile();
        }

        /// <summary>
        /// Works only on the first display setting, so at least one setting must exist. For each of
        /// T1 and T2 that appears in variableNames, the mark is moved to the value truncated to a
        /// data number (1234.9 becomes 1234), or a new mark is added if none exists.
        /// </summary>
        protected void UpdateLVRTMark(List<string> variableNames, List<double> variableValues)
        {
            var settings = this.dataModel.GetDisplaySettings();

            int t1Index = variableNames.IndexOf("T1");
            int t2Index = variableNames.IndexOf("T2");

            // An empty label in the returned pair is treated as "no such mark yet".
            var t1Pair = FileViewDataModel.FindMark(settings[0], "T1");
            var t2Pair = FileViewDataModel.FindMark(settings[0], "T2");
            if (!string.IsNullOrEmpty(t1Pair.Value.label) && t1Index >= 0)
            {
                var number = t1Pair.Key;
                var mark = t1Pair.Value;
                mark.dataNo = (long)variableValues[t1Index];

                // The changed mark is stored back under its number, so the setting holds the new
                // dataNo.
                settings[0].dataMarks[number] = mark;
            }
            else if (t1Index >= 0)
            {
                // A groupMask of -1L sets all 64 bits. MarkNo -1 and the current time are used for
                // a mark created here.
                var mark = new DataMark()
                {
                    dataNo = (long)variableValues[t1Index],
                    groupMask = -1L,
                    label = DataMarkHelper.MakeMarkParam("T1", invisibleInTrend: false, visibleInSpectrum: true),
                    MarkNo = -1,
                    time = DateTime.Now,
                    dataTime = DateTime.Now,
                };

                settings[0].AddMark(mark);
            }

            if (!string.IsNullOrEmpty(t2Pair.Value.label) && t2Index >= 0)
            {
                var number = t2Pair.Key;
                var mark = t2Pair.Value;
                mark.dataNo = (long)variableValues[t2Index];

                settings[0].dataMarks[number] = mark;
            }
            else if (t2Index >= 0)
            {
                var mark = new DataMark()
                {
                    dataNo = (long)variableValues[t2Index],
                    groupMask = -1L,
                    label = DataMarkHelper.MakeMarkParam("T2", invisibleInTrend: false, visibleInSpectrum: true),
                    MarkNo = -1,
                    time = DateTime.Now,
                    dataTime = DateTime.Now,
                };

                settings[0].AddMark(mark);
            }
        }

        public bool MakeLVRTReport(MelviRix.Report.ReportSetting setting, CultureInfo culture)
        {
            string trendFileName = "trend.png";
            // Same steps as MakeReport, but the report is produced by the model's LVRT report
            // method.
            this.ExportTrendBmp(System.IO.Path.Combine(setting.ResourceDictionary, trendFileName));

            DateTime cursorA, cursorB;
            this.monitor.GetCursor(out cursorA, out cursorB);

            bool isStatisticVisible = false;
            if (this.statisticsPanel != null && this.statisticsPanel.IsVisible)
            {
                isStatisticVisible = true;
            }

            return this.dataModel.MakeLVRTReport(setting, this.monitor.GetActiveGroupNo(), cursorA, cursorB,
                this.monitor.IsMinized(), isStatisticVisible, culture);
        }

        public void SetLvrtMathSetting(string wiring, string[] funcs, string[] phases, string[] norfuncs, string[] elements,
            string[] periods, List<int> chNoList, EnumValueType valueType, double ratedU = 400, double ratedPhaseU = 230, double ratedP = 1000,
            double ratedI = 2.5, bool isExtFunc = false)
        {
            // Forwards all settings, including the default rated values, to the model unchanged.
            this.dataModel.SetLvrtMathSetting(wiring, funcs, phases, norfuncs, elements, periods, chNoList, valueType, ratedU,
                ratedPhaseU, ratedP, ratedI, isExtFunc);
        }

        public void SetLVRTSetting(string wiring, string[] funcs, string[] phases, string[] norfuncs, string[] elements,
            string[] periods, List<int> chNoList, EnumValueType valueType, double ratedU = 400, double ratedPhaseU = 230,
            double ratedP = 1000, double ratedI = 2.5, bool isExtFunc = false)
        {
            this.dataModel.SetLVRTSetting(wiring, funcs, phases, norfuncs, elements, periods, chNoList, valueType, ratedU,
                ratedPhaseU, ratedP, ratedI, isExtFunc);
        }
        public string GetISPSetting()
        {
            return this.dataModel.ISPSetting;
        }

        public LvrtSettingDataModel GetLVRTSetting()
        {
            return this.dataModel.LvrtSetting;
        }

        public void SetLvrt(bool islvrt, bool islvrtDemo)
        {
            // The control and the monitor enter LVRT mode for real or demo use, while the model is
            // told only about real use. For example, (false, true) turns the monitor's LVRT mode
            // on and leaves the model's IsVRT false.
            this.IsVRT = islvrt | islvrtDemo;
            this.dataModel.IsVRT = islvrt;
        }

        private void UpdateDisplaySetting()
        {
            var settings = this.dataModel.GetDisplaySettings();
            // Does nothing when there are no settings. The monitor and data list get the full
            // list, while the alarm and statistics windows get only the first setting's label and
            // time mode.
            if (settings != null && settings.Count > 0)
            {
                this.monitor.UpdateDisplaySetting(settings);

                if (this.dataListViewPanel != null)
                {
                    this.dataListViewPanel.UpdateDisplaySetting(settings);
                }
                if (this.alarmListViewPanel != null)
                {
                    this.alarmListViewPanel.UpdateDisplaySetting(settings[0].labelMode, settings[0].timeMode);
                }
                if (this.statisticsPanel != null)
                {
                    this.statisticsPanel.UpdateDisplaySetting(settings[0].labelMode, settings[0].timeMode);
                }
            }
        }

        /// <summary>
        /// Starts from a clone of the first file's setting. For each group and wave, the first file
        /// in list order that uses that wave supplies it and marks the group used. For example, if
        /// wave 3 of group 0 is unused in file 0 but used in file 1, file 1's wave is copied. Every
        /// setting needs at least as many groups and waves as the first. Returns null for a null or
        /// empty list.
        /// </summary>
        private DisplaySetting MergeDisplaySetting(List<DisplaySetting> settings)
        {
            DisplaySetting setting = null;
            if (settings != null && settings.Count > 0)
            {
                setting = DisplaySettingHelper.Clone(settings[0]);

                for (int g = 0; g < setting.groups.Length; g++)
                {
                    for (int waveIndex = 0; waveIndex < setting.groups[g].waves.Length; waveIndex++)
                    {
                        for (int n = 0; n < settings.Count; n++)
                        {
                            if (settings[n].groups[g].waves[waveIndex].use)
                            {
                                setting.groups[g].use = true;
                                setting.groups[g].waves[waveIndex] = DisplaySettingHelper.Clone(settings[n].groups[g].waves[waveIndex]);
                                break;
                            }
                        }
                    }
                }
            }

            return setting;
        }

        private void OnMonitorCursorChanged(object sender, long cursorA, long cursorB)
        {
            // Senders of any other type are ignored. Data numbers are converted to times through
            // the sending monitor before being passed to the lists.
            var monitor = sender as WSingleIntervalMonitorPanel;
            if (monitor != null)
            {
                var start = monitor.GetCursorTime(cursorA);
                var end = monitor.GetCursorTime(cursorB);

                if (this.alarmListViewPanel != null && this.alarmListViewPanel.IsVisible)
                {
                    this.alarmListViewPanel.UpdateSelection(null, start, end);
                }

                if (this.dataListViewPanel != null && this.dataListViewPanel.IsVisible)
                {
                    // The data list also receives the sending monitor's group number, while the
                    // alarm list gets only the time range.
                    this.dataListViewPanel.UpdateSelection(start, end, monitor.GroupNo);
                }
            }
        }

        private SMonitorGroupInfo ConvertMonitorGroupInfo(MelviRix.DAQEngine.MonitorGroupInfo info)
        {
            // Copies the provider, display setting and group number into the monitor-facing type.
            var result = new SMonitorGroupInfo()
            {
                DataProvider = info.DataProvider,
                DisplaySetting = info.DisplaySetting,
                MonitorGroupNo = info.MonitorGroupNo,
            };

            return result;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the control is hidden, each side window that has been created is asked to close
            // its dialog. The panel objects are kept for reuse.
            if (!this.IsVisible)
            {
                if (this.alarmListViewPanel != null)
                {
                    this.alarmListViewPanel.CloseDialog();
                }
                if (this.dataListViewPanel != null)
                {
                    this.dataListViewPanel.CloseDialog();
                }
                if (this.statisticsPanel != null)
                {
                    this.statisticsPanel.CloseDialog();
                }
            }
        }
    }
}
