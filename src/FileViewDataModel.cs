/*
 * Holds the state behind a window that views recorded measurement files. It opens one data file,
 * or every file of the same recording, and builds one monitor group (data provider plus display
 * setting) per file. Then a background worker loads all data blocks and restores the side entries
 * kept beside the first file: display settings, alarms, statistic marks, ISP and LVRT settings,
 * math setting and math cache. OnDataProviderReady fires when providers are ready for display. The
 * other public methods serve the UI with CSV export, alarms, statistics, reports, statistic marks
 * and LVRT math, and CloseDataFile writes the edited state back. Long work runs on
 * BackgroundWorker or an STA thread and reports progress to the main window when it implements
 * IBusyIndicator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

using CustomWindow;

using MelviRix.BlockFile;
using MelviRix.Data.Core;
using MelviRix.Data.CSVFile;
using MelviRix.Data.DataFileAccess;
using MelviRix.Data.Provider;
using MelviRix.Data.WDFFile;
using MelviRix.Data.WVFFile;
using MelviRix.Log;
using MelviRix.Math;
using MelviRix.Message;
using MelviRix.Report;
using MelviRix.WPF.Controls.Monitor;

namespace MelviRix.Monitor
{
    /// <summary>
    /// monitorGroups is the shared core of the class. ConstructHistoryDataProvider adds one group
    /// per file in the order of dataFiles, so index i of monitorGroups is treated as index i of
    /// dataFiles by CloseDataFile, OnReqBlockData and the settings restore in OpenDataFiles.
    /// </summary>
    public class FileViewDataModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// 暂有外部程序写入文件的情况，为避免未写入成功的文件损坏，此属性保存最多能读取到的数据数量
        /// </summary>
        public int DataBlockSize { get; set; }
        public int ActiveProviderIndex { get; set; }
        /// <summary>
        /// Files opened successfully, in the order of dataFiles. The list is cleared at the start
        /// of every open and refilled by ConstructHistoryDataProvider, so after a failure it holds
        /// only the files that opened before the failing one.
        /// </summary>
        public List<string> CurrentFiles { get; private set; }
        /// <summary>
        /// Set on every OpenDataFile call. When true, the view starts at the newest data instead of
        /// the saved view position, alarms are recomputed from the data instead of read from the
        /// .paf file, and SaveAlarmToFile writes nothing.
        /// </summary>
        private bool ActiveMode { get; set; }
        /// <summary>
        /// UTF-8 text of the .isp entry of the first data file, or empty. OpenDataFiles derives
        /// LvrtSetting from it when no .lvrt entry can be loaded.
        /// </summary>
        public string ISPSetting { get; private set; }
        /// <summary>
        /// Replaced on each load by the stored .lvrt entry or by a new default object, and written
        /// back as the .lvrt entry by CloseDataFile.
        /// </summary>
        public LvrtSettingDataModel LvrtSetting { get; set; }
        /// <summary>
        /// Read only by MakeFileReader, where it decides which reader a .wdf file gets.
        /// </summary>
        public bool IsVRT { get; set; } = false;

        /// <summary>
        /// timeMode and labelMode are kept here as well as in each display setting, so settings
        /// that arrive later (from a reader or from a .pts entry) can be given the same values
        /// before they are shown.
        /// </summary>
        protected int timeMode = 0;
        protected List<SMonitorGroupInfo> monitorGroups = null;
        protected LabelMode labelMode = LabelMode.Channel;
        /// <summary>
        /// Taken from each reader that opens successfully, so after a multi-file open it holds the
        /// value reported by the last file. It is reset to empty at the start of each construction.
        /// </summary>
        private string deviceSerialNo = "";
        /// <summary>
        /// Sorted by ByAlarmTime. It is null until first loaded and is reset to null after files
        /// are reopened, so the next LoadAlarms or report builds it again. Alarms the comparer
        /// ranks as equal are held only once, because SortedSet ignores an Add for an element it
        /// considers already present.
        /// </summary>
        private SortedSet<AlarmInfo> alarms;

        /// <summary>
        /// Built after each load with one entry per monitor group. It shares the DisplaySetting
        /// objects with monitorGroups, but its providers are the unprocessed input for math: WVF
        /// and WDF providers are copied into memory first. ExecuteMath may later replace
        /// monitorGroups[0].DataProvider with the math output, while this list keeps the source.
        /// </summary>
        protected List<SMonitorGroupInfo> rawMonitorGroups;         //未经演算的Provider
        /// <summary>
        /// The math engine is set up twice: once by ShowMathSettingPanel for the panel, and once by
        /// ExecuteMath. Only the provider returned by ExecuteMath's setup is put into
        /// monitorGroups.
        /// </summary>
        protected HistoryMathEngine mathEngine = new HistoryMathEngine(true, false);
        /// <summary>
        /// Current math configuration. It is replaced by the .math entry on load, by the OK handler
        /// of the math panel, or by SetLvrtMathSetting, and reset to a new object when no .math
        /// entry can be read.
        /// </summary>
        protected MathSetting mathSetting = new MathSetting();
        protected MathCalculationEx mathCalc;
        /// <summary>
        /// Set when math is run from the settings panel and cleared after every load. CloseDataFile
        /// writes the .math entry and the math cache only when it is set.
        /// </summary>
        protected bool mathExecuted;
        /// <summary>
        /// Last math settings dialog, kept so it can be closed before ShowMathSettingPanel opens a
        /// new one.
        /// </summary>
        protected CustomDialog mathSettingDlg;

        /// <summary>
        /// Paths of the files of the current recording. The .math, .mark, .lvrt, .isp and cache
        /// paths and the .paf alarm file are all derived from dataFiles[0], while .pts display
        /// settings are kept per file.
        /// </summary>
        protected List<string> dataFiles;
        protected long readDataNo;//读文件开始编号
        protected int readMarkIndex;
        /// <summary>
        /// One reader per file, in the order of dataFiles. A reader is added before its
        /// OpenDataFile call, so a reader whose file failed to open can still be in the list.
        /// </summary>
        protected List<IDataFileReader> fileReaders;
        /// <summary>
        /// Holds the statistic mark settings. It is loaded from the .mark path after each open and
        /// used by the mark methods and the LVRT report.
        /// </summary>
        protected StatisticMarkManager smarkMgr = new StatisticMarkManager();

        /// <summary>
        /// Raised with this model as sender and null arguments. This happens at the end of loading
        /// (after stored math has finished, when there is some) and after math started from the
        /// panel's OK handler has finished.
        /// </summary>
        public System.EventHandler OnDataProviderReady;

        /// <summary>
        /// Interval written into every LVRT expression when extended functions are on; otherwise
        /// SetLvrtMathSetting uses 1.0.
        /// </summary>
        protected const double extInterval = 0.2;

        /// <summary>
        /// Name of the top-level JSON property that holds the alarm array in the .paf file; both
        /// the writer and the reader use it.
        /// </summary>
        private string rootJsonKey = "alarms";

        /// <summary>
        /// Only prepares empty state. Nothing is read until OpenDataFile, so monitorGroups,
        /// fileReaders and rawMonitorGroups stay null until then.
        /// </summary>
        public FileViewDataModel()
        {
            readDataNo = -1;
            readMarkIndex = -1;
            dataFiles = new List<string>();

            CurrentFiles = new List<string>();
            DataBlockSize = 200000;
            ActiveProviderIndex = 0;
            ActiveMode = false;

            // The statistic mark manager is initialized once here, and LoadStatisticMarkSetting
            // later loads its items for each opened recording.
            smarkMgr.Initialize();

            mathCalc = new MathCalculationEx();

            ISPSetting = "";
            LvrtSetting = new LvrtSettingDataModel();
        }

        /// <summary>
        /// Returns FailedToOpenFile, without touching dataFiles, when the chosen path does not
        /// exist. With openAll, GetDataFiles adds the other monitor-group files of the same
        /// recording. Otherwise only the chosen file is opened. The returned code covers only the
        /// synchronous construction of providers. Block loading, settings restore and math continue
        /// on a background worker, and their end is signalled by OnDataProviderReady.
        /// </summary>
        public ErrorCode OpenDataFile(string dataFile, bool activeMode, bool openAll = true)
        {
            ErrorCode errorCode = ErrorCode.Success;
            // CurrentFiles is cleared before the existence check, so a failed open also leaves the
            // list empty.
            CurrentFiles.Clear();
            ActiveMode = activeMode;

            if (File.Exists(dataFile))
            {
                List<string> files = new List<string>();

                if (openAll)
                {
                    files = GetDataFiles(dataFile);
                }
                else
                {
                    files.Add(dataFile);
                }

                errorCode = this.OpenDataFile(files);
            }
            else
            {
                errorCode = ErrorCode.FailedToOpenFile;
            }

            return errorCode;
        }

        /// <summary>
        /// Writes the view state back into the first file's block file. It does nothing when no
        /// file is open or the block file cannot be reopened. Display settings go to the .pts entry
        /// of each file; the LVRT setting, math setting and math cache go to entries of the first
        /// file.
        /// </summary>
        public void CloseDataFile()
        {
            if (dataFiles.Count > 0 && BlockFileTool.OpenExistFile(dataFiles[0]))
            {
                // PrepareWriteFrom receives 2 when the block file holds an .isp entry and 1
                // otherwise. The values are passed through to BlockFileTool as they are.
                if (!string.IsNullOrEmpty(BlockFileTool.FindFile(".isp")))
                {
                    BlockFileTool.PrepareWriteFrom(2);
                }
                else
                {
                    BlockFileTool.PrepareWriteFrom(1);
                }

                List<DisplaySetting> settings = GetDisplaySettings();

                // Settings and files are paired by position, and any extra settings or files are
                // skipped. GetDisplaySettings returns a list that is never null, so the null test
                // only guards the loop.
                for (int i = 0; settings != null && i < settings.Count && i < dataFiles.Count; i++)
                {
                    SaveDisplaySetting(settings[i], dataFiles[i]);
                }

                SaveLVRTSetting(dataFiles[0]);

                // The math setting and its cache are written only after the user ran math from the
                // panel, so math that only ran during loading does not rewrite them.
                if (mathExecuted)
                {
                    SaveMathSetting(MakeMathSettingFilePath(), mathSetting);
                    SaveMathCacheFile();
                }

                // Alarms are written as a plain JSON file beside the first data file, through
                // File.WriteAllText rather than the block file.
                SaveAlarmToFile();

                // Display settings, LVRT settings and alarms are written before Close(true)
                // commits the block file.
                BlockFileTool.Close(true);
            }
        }


        /// <summary>
        /// Reopens the current dataFiles with the same steps as OpenDataFile. Unlike OpenDataFile,
        /// it leaves dataFiles as it is when construction fails.
        /// </summary>
        public ErrorCode UpdateOpenedFiles()
        {
            return this.OpenDataFiles();
        }

        /// <summary>
        /// Returns a new list in monitor group order. Before any file is opened the list is empty
        /// rather than null.
        /// </summary>
        public List<IDataProvider> GetDataProviders()
        {
            List<IDataProvider> providers = new List<IDataProvider>();

            if (monitorGroups != null)
            {
                foreach (SMonitorGroupInfo g in monitorGroups)
                {
                    providers.Add(g.DataProvider);
                }
            }

            return providers;
        }

        /// <summary>
        /// Returns null when index is not below the group count. monitorGroups is not checked for
        /// null here, so a file must have been opened first.
        /// </summary>
        public IDataProvider GetDataProvider(int index = 0)
        {
            IDataProvider provider = null;

            if (monitorGroups.Count > index)
            {
                provider = monitorGroups[index].DataProvider;
            }

            return provider;
        }

        #region 表示条件
        /// <summary>
        /// Returns a new list holding the live DisplaySetting objects, so changes made through it
        /// reach the groups. It is empty before any file is opened.
        /// </summary>
        public List<DisplaySetting> GetDisplaySettings()
        {
            List<DisplaySetting> settings = new List<DisplaySetting>();

            if (monitorGroups != null)
            {
                foreach (SMonitorGroupInfo g in monitorGroups)
                {
                    settings.Add(g.DisplaySetting);
                }
            }

            return settings;
        }

        /// <summary>
        /// Returns null before any file is opened and when index is beyond the group count.
        /// </summary>
        public DisplaySetting GetDisplaySetting(int index = 0)
        {
            DisplaySetting setting = null;

            if (monitorGroups != null && monitorGroups.Count > index)
            {
                setting = monitorGroups[index].DisplaySetting;
            }

            return setting;
        }
        /// <summary>
        /// Matches on MonitorGroupNo, which comes from the file name, not on the position in the
        /// list. When several groups share a number the first one wins, and null is returned when
        /// none matches.
        /// </summary>
        public DisplaySetting GetDisplaySettingByMonitorGroupNo(int monitorGroupNo)
        {
            DisplaySetting setting = null;

            var groups = monitorGroups.Where(i => i.MonitorGroupNo == monitorGroupNo);
            if (groups != null)
            {
                // Null when no group has this number.
                var group = groups.ToList().FirstOrDefault();
                if (group != null)
                {
                    setting = group.DisplaySetting;
                }
            }

            return setting;
        }

        /// <summary>
        /// Copies the given settings field by field into the existing DisplaySetting objects, so
        /// references already held by views see the changes. Lists are paired by index up to the
        /// shorter one. The inner group and wave loops use this model's array lengths, so each
        /// source array needs at least as many entries.
        /// </summary>
        public void UpdateDisplaySetting(List<DisplaySetting> settings)
        {
            //此调用是为了弹出的Trend, Wave窗口内的表示条件变化可以同步给文件表示窗口
            if (monitorGroups != null && settings != null)
            {
                for (int i = 0; i < monitorGroups.Count && i < settings.Count; i++)
                {
                    int groupNum = monitorGroups[i].DisplaySetting.groups.Length;
                    for (int j = 0; j < groupNum; j++)
                    {
                        GroupSetting group = monitorGroups[i].DisplaySetting.groups[j];
                        GroupSetting sourceGroup = settings[i].groups[j];

                        group.use = sourceGroup.use;
                        group.groupName = sourceGroup.groupName;

                        // The use flag copied above is replaced after the wave loop: a group ends
                        // up in use only when at least one of its waves has a logical channel
                        // number of 0 or more. For example, waves with channel numbers -1, 5 and
                        // -1 leave the group in use, while all -1 turn it off.
                        bool use = false;
                        int waveNum = group.waves.Length;
                        for (int k = 0; k < waveNum; k++)
                        {
                            WaveSetting wave = group.waves[k];
                            WaveSetting sourceWave = sourceGroup.waves[k];

                            wave.use = sourceWave.use;
                            wave.color = sourceWave.color;
                            wave.format = sourceWave.format;
                            wave.index = sourceWave.index;
                            wave.logicalChNo = sourceWave.logicalChNo;
                            wave.meterType = sourceWave.meterType;
                            wave.scaleMax = sourceWave.scaleMax;
                            wave.scaleMin = sourceWave.scaleMin;
                            // The y-axis is cloned so the two display settings do not share one
                            // axis object, and later edits in one window do not change the other.
                            wave.yAxis = sourceWave.yAxis.Clone();
                            wave.zoneMax = sourceWave.zoneMax;
                            wave.zoneMin = sourceWave.zoneMin;

                            if (wave.logicalChNo >= 0)
                            {
                                use = true;
                            }
                        }

                        group.use = use;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the whole DisplaySetting reference, unlike UpdateDisplaySetting, which copies
        /// values into the existing object. A negative or out-of-range index is ignored.
        /// </summary>
        public void SetDisplaySetting(int index, DisplaySetting setting)
        {
            //此调用是为了弹出的Trend, Wave窗口内的表示条件变化可以同步给文件表示窗口
            if (monitorGroups != null && monitorGroups.Count > index && index >= 0)
            {
                monitorGroups[index].DisplaySetting = setting;
            }
        }

        /// <summary>
        /// The modes are stored for settings that are loaded later, and applied to every group that
        /// already exists.
        /// </summary>
        public void SetViewParam(LabelMode labelMode, int timeMode)
        {
            this.labelMode = labelMode;
            this.timeMode = timeMode;

            if (monitorGroups != null)
            {
                for (int i = 0; i < monitorGroups.Count; i++)
                {
                    monitorGroups[i].DisplaySetting.labelMode = labelMode;
                    monitorGroups[i].DisplaySetting.timeMode = timeMode;
                }
            }
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, and null before any file has been opened.
        /// </summary>
        public List<SMonitorGroupInfo> GetMonitorGroups()
        {
            return monitorGroups;
        }
        #endregion

        #region 导出CSV
        /// <summary>
        /// Asks once about overwriting, then exports. When any reader is a TrendDataFileReader, the
        /// export waits until ExecAllDataAction has loaded all data blocks; for other readers it
        /// starts at once. The export itself runs on a background worker, so this method returns
        /// before the files are written.
        /// </summary>
        public void ExportCSV(
            string path, bool exportFileHeader, bool exportAlarm,
            string softwareName, string versionNo, int groupNo,
            DateTime start, DateTime end)
        {
            FileInfo fi = new FileInfo(path);
            // The name is the path without its extension.
            string name = path.Substring(0, path.Length - fi.Extension.Length);

            if (monitorGroups != null)
            {
                // The names checked here follow the scheme of SaveCSVDataFile: name-1.ext,
                // name-2.ext and so on per group, or the given path itself for a single group. For
                // example, out.csv with two groups checks out-1.csv and out-2.csv.
                for (int i = 0; i < monitorGroups.Count; i++)
                {
                    string filePath = name + "-" + (i + 1).ToString() + fi.Extension;
                    if (monitorGroups.Count == 1) { filePath = name + fi.Extension; }

                    // The first existing file raises a single overwrite warning. Confirming stops
                    // the check for the remaining files, and declining cancels the whole export.
                    if (File.Exists(filePath))
                    {
                        if (MessageDialog.ShowWarning(
                            Application.Current.MainWindow, WarningCode.RewriteFiles))
                        {
                            break;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }

            if (this.IsTrendReaderExist())
            {
                ExecAllDataAction(
                    () =>
                    {
                        this.SaveCSVDataFileAsync(
                            path, exportFileHeader, exportAlarm,
                            softwareName, versionNo, groupNo, start, end);
                    }
                );
            }
            else
            {
                this.SaveCSVDataFileAsync(
                    path, exportFileHeader, exportAlarm,
                    softwareName, versionNo, groupNo, start, end);
            }
        }

        /// <summary>
        /// 正常工作时，所有显示条件的LabelMode应该一样
        /// </summary>
        /// <returns></returns>
        public LabelMode GetLabelMode()
        {
            // Reads group 0 only and returns Channel when no group exists.
            LabelMode mode = LabelMode.Channel;

            if (monitorGroups != null && monitorGroups.Count > 0)
            {
                mode = monitorGroups[0].DisplaySetting.labelMode;
            }

            return mode;
        }
        public int GetTimeMode()
        {
            // Reads group 0 only and returns 0 when no group exists.
            int mode = 0;

            if (monitorGroups != null && monitorGroups.Count > 0)
            {
                mode = monitorGroups[0].DisplaySetting.timeMode;
            }

            return mode;
        }

        #endregion

        #region 警报画面
        /// <summary>
        /// Loads alarms, then runs postAction. When all groups hold more than 10000 data points in
        /// total, loading runs on a background worker with a progress indicator, and postAction
        /// runs from the completed handler. Otherwise loading and postAction both run on the
        /// calling thread before this method returns.
        /// </summary>
        public void LoadAlarms(Action postAction)
        {
            if (NeedLoadAlarmsExplicitly())
            {
                string tip = Resource.IDS_LoadAlarmList;
                BackgroundWorker work = new BackgroundWorker();
                work.WorkerReportsProgress = true;
                IBusyIndicator busyIndicator = Application.Current.MainWindow as IBusyIndicator;

                work.DoWork += delegate (object s, DoWorkEventArgs args)
                {
                    // The worker's ReportProgress is handed in as the progress callback, so
                    // percentages reach the indicator through ProgressChanged and not from the
                    // worker thread.
                    LoadAlarmsSync(
                    (percent) =>
                    {
                        work.ReportProgress(percent);
                    }
                    );
                };

                work.ProgressChanged += (object sender, ProgressChangedEventArgs e) =>
                {
                    if (busyIndicator != null)
                    {
                        busyIndicator.UpdateProgressIndicator(e.ProgressPercentage);
                    }
                };

                work.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) =>
                {
                    if (busyIndicator != null)
                    {
                        busyIndicator.HideProgressIndicator();
                    }
                    if (postAction != null)
                    {
                        postAction();
                    }
                };

                if (busyIndicator != null)
                {
                    busyIndicator.ShowProgressIndicator(tip);
                }

                work.RunWorkerAsync();
            }
            else
            {
                LoadAlarmsSync(null);
                if (postAction != null)
                {
                    postAction();
                }
            }
        }

        /// <summary>
        /// Returns a copy in ByAlarmTime order, so callers may change the list without touching the
        /// model. Returns null while alarms have never been loaded.
        /// </summary>
        public List<AlarmInfo> GetAlarms()
        {
            if (this.alarms == null)
            {
                return null;
            }

            return new List<AlarmInfo>(alarms);
        }

        public string GetFileDeviceSerialNo()
        {
            return this.deviceSerialNo;
        }

        /// <summary>
        /// Writes the alarm set as JSON to the .paf file beside the first data file and overwrites
        /// any earlier content. It is skipped when no file is open, alarms were not loaded, or the
        /// model is in active mode. The property names are the ones LoadAlarmsFromFile reads back,
        /// and AlarmType is stored as its integer value.
        /// </summary>
        public void SaveAlarmToFile()
        {
            string filePath = GetAlarmFileFullPath();
            if (filePath != string.Empty && alarms != null && !ActiveMode)
            {
                Newtonsoft.Json.Linq.JArray jAlarms = new Newtonsoft.Json.Linq.JArray();

                Newtonsoft.Json.Linq.JObject jRoot = new Newtonsoft.Json.Linq.JObject();
                jRoot[rootJsonKey] = jAlarms;

                foreach (AlarmInfo alarm in alarms)
                {
                    Newtonsoft.Json.Linq.JObject jAlarm = new Newtonsoft.Json.Linq.JObject();
                    jAlarm["ChannelNo"] = alarm.TagInfo.channelInfo.no;
                    jAlarm["Unit"] = alarm.TagInfo.channelInfo.unit;
                    jAlarm["TagNo"] = alarm.TagInfo.tagNo;
                    jAlarm["TagComment"] = alarm.TagInfo.tagComment;
                    jAlarm["AlarmOnDataNo"] = alarm.AlarmOnDataNo;
                    jAlarm["AlarmOffDataNo"] = alarm.AlarmOffDataNo;
                    jAlarm["Interval"] = alarm.Interval;
                    jAlarm["AlarmLevel"] = alarm.AlarmLevel;
                    jAlarm["AlarmType"] = (int)alarm.AlarmType;
                    jAlarm["AlarmOnTime"] = alarm.AlarmOnTime;
                    jAlarm["AlarmOffTime"] = alarm.AlarmOffTime;
                    jAlarms.Add(jAlarm);
                }

                File.WriteAllText(filePath, jRoot.ToString(), System.Text.Encoding.UTF8);
            }
        }
        #endregion

        #region 统计窗口
        /// <summary>
        /// Works like ExportCSV. With a trend reader, statistics start only after all data blocks
        /// are loaded. postAction is then called from the statistics worker's completed handler.
        /// </summary>
        public void GenerateStatistic(int groupNo, DateTime cursorA, DateTime cursorB,
            Action<List<StatisticResult>> postAction)
        {
            if (this.IsTrendReaderExist())
            {
                ExecAllDataAction(
                    () =>
                    {
                        GenerateStatisticAsync(groupNo, cursorA, cursorB, postAction);
                    }
                );
            }
            else
            {
                GenerateStatisticAsync(groupNo, cursorA, cursorB, postAction);
            }
        }
        #endregion

        #region 报告
        /// <summary>
        /// Builds a report on a new thread, so the caller returns true at once. Errors are shown
        /// later through the dispatcher. The thread is set to STA and given the caller's culture,
        /// and that culture governs the number and date formatting done on it. Progress moves
        /// through 10, 20, 60, 90 and 100 percent.
        /// </summary>
        public bool MakeReport(ReportSetting setting, int groupNo,
            DateTime cursorA, DateTime cursorB, bool makeCursorData, bool makeStatisticData,
            System.Globalization.CultureInfo culture)
        {
            IBusyIndicator busyIndicator = Application.Current.MainWindow as IBusyIndicator;

            Thread reportThread = new Thread(new ThreadStart(() =>
            {
                ReportErrorCode errorCode = ReportErrorCode.Success;
                ReportMaker reportMaker = new ReportMaker();

                reportMaker.Setup(setting, groupNo);
                errorCode = reportMaker.PreMakeReport();
                if (errorCode == ReportErrorCode.Success)
                {
                    busyIndicator.UpdateProgressIndicator(10);
                    reportMaker.MakeReportInfoData();
                    reportMaker.MakeReportTrendImageData("trend.png");
                    reportMaker.MakeReportChannelSettingData();
                    busyIndicator.UpdateProgressIndicator(20);
                    reportMaker.MakeCurosrData(makeCursorData);

                    List<StatisticResult> statisticDatas = null;
                    if (makeStatisticData)
                    {
                        //同步调用统计数据
                        GenerateStatisticSync(groupNo, cursorA, cursorB, out statisticDatas, null);
                    }
                    reportMaker.MakeDataStatisticData(statisticDatas, GetLabelMode(), GetTimeMode());
                    busyIndicator.UpdateProgressIndicator(60);

                    // When alarms were never loaded, they are loaded here on the report thread
                    // before the alarm section is built.
                    if (alarms == null)
                    {
                        LoadAlarmsSync(null);
                    }

                    reportMaker.MakeAlarmData(alarms, GetLabelMode(), GetTimeMode());
                    busyIndicator.UpdateProgressIndicator(90);
                    errorCode = reportMaker.PostMakeReport();
                    busyIndicator.UpdateProgressIndicator(100);
                }

                if (busyIndicator != null)
                {
                    busyIndicator.HideProgressIndicator();
                }

                if (errorCode != ReportErrorCode.Success)
                {
                    // The error dialog is posted to the UI dispatcher, because the report thread
                    // does not own the main window.
                    Application.Current.Dispatcher.BeginInvoke((Action)delegate
                    {
                        MessageDialog.ShowError(
                            Application.Current.MainWindow,
                            ConvertReportErrorCode(errorCode),
                            ReportMaker.ReportOutputFilePath);
                    });
                }
            }));
            reportThread.CurrentCulture = culture;
            reportThread.CurrentUICulture = culture;
            reportThread.SetApartmentState(ApartmentState.STA);

            if (busyIndicator != null)
            {
                busyIndicator.ShowProgressIndicator(Resource.IDS_MakeReport);
            }
            reportThread.Start();

            return true;
        }
        #endregion

        #region 统计标志
        /// <summary>
        /// Returns the shared manager, so changes made by callers go straight into the model's mark
        /// settings.
        /// </summary>
        public StatisticMarkManager GetStatisticMarkMgr()
        {
            return this.smarkMgr;
        }

        /// <summary>
        /// Loads from the .mark path of the first data file. The path is empty when no file is
        /// open.
        /// </summary>
        public void LoadStatisticMarkSetting()
        {
            smarkMgr.Load(this.MakeMarkSettingFilePath());
        }

        /// <summary>
        /// Looks up a mark of display setting 0 by its number. When its label parses as an LVRT
        /// statistics mark, the statistic setting with the parsed number gets T set to the mark's
        /// timespan times 1000. For example, a timespan of 0.15 gives T = 150. Marks that are
        /// missing or do not parse change nothing.
        /// </summary>
        public void UpdateStatisticMark(int markNo)
        {
            DisplaySetting setting = GetDisplaySetting(0);
            if (setting.dataMarks.ContainsKey(markNo))
            {
                int smarkNo = 0;
                MarkLVRTStatisticsParam param;

                if (DataMarkHelper.TryParseMarkLVRTStatisticsParam(setting.dataMarks[markNo].label, out _, out smarkNo, out param))
                {
                    var item = smarkMgr.SettingItemList.Where(m => m.No == smarkNo).FirstOrDefault();
                    if (item != null)
                    {
                        item.T = param.timespan * 1000;
                    }
                }
            }
        }

        /// <summary>
        /// Does not remove the mark itself. Every statistic setting with the parsed number is
        /// detached by setting RefChNo to -1 and clearing RefChNoStr. ConstructStatisticMark keeps
        /// only settings with RefChNo above 0, so a detached setting no longer produces a mark.
        /// </summary>
        public void DeleteStatisticMark(DataMark mark)
        {
            int smarkNo = 0;
            if (DataMarkHelper.TryParseMarkLVRTStatisticsParam(mark.label, out _, out smarkNo, out _))
            {
                for (int i = 0; i < smarkMgr.SettingItemList.Count; i++)
                {
                    if (smarkMgr.SettingItemList[i].No == smarkNo)
                    {
                        smarkMgr.SettingItemList[i].RefChNo = -1;
                        smarkMgr.SettingItemList[i].RefChNoStr = "";
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the statistic marks of display setting 0 from the active statistic settings
        /// (RefChNo above 0) and the current T1 and T2 marks. A mark whose label parses as a
        /// statistics mark is rebuilt with its old number and y offset when an active setting
        /// matches, and deleted when none does. An active setting without a mark gets a new mark
        /// with offset 0.
        /// </summary>
        public void ConstructStatisticMark()
        {
            DisplaySetting setting = GetDisplaySetting(0);

            long T1 = -1;
            long T2 = -1;
            DateTime T1Time = DateTime.MinValue;
            DateTime T2Time = DateTime.MinValue;
            GetStatisticT1T2Mark(setting, out T1, out T1Time, out T2, out T2Time);

            List<int> delMarkNos = new List<int>();

            List<StatisticMarkSetting> stmarkSettings = smarkMgr.SettingItemList.Where(m => m.RefChNo > 0).ToList();

            // The rebuilt marks and the numbers to delete are collected first, and dataMarks is
            // changed only after the loop, so the loop over its keys never sees the collection
            // change.
            List<DataMark> statisticMarks = new List<DataMark>();
            foreach (int markNo in setting.dataMarks.Keys)
            {
                int smarkNo = 0;
                MarkLVRTStatisticsParam param;

                if (DataMarkHelper.TryParseMarkLVRTStatisticsParam(setting.dataMarks[markNo].label, out _, out smarkNo, out param))
                {
                    var stmarkSetting = stmarkSettings.Where(m => m.No == smarkNo).FirstOrDefault();
                    if (stmarkSetting != null)
                    {
                        DataMark mark = StatisticMarkManager.MakeDataMark(setting, stmarkSetting, T1, T2, T1Time, T2Time, param.offsetY);
                        mark.MarkNo = markNo;
                        statisticMarks.Add(mark);
                        // Removing the matched setting lets each active setting produce at most
                        // one mark. The settings still left over get new marks in the next loop.
                        stmarkSettings.Remove(stmarkSetting);
                    }
                    else
                    {
                        delMarkNos.Add(markNo);
                    }
                }
            }

            foreach (StatisticMarkSetting stmarkSetting in stmarkSettings)
            {
                DataMark mark = StatisticMarkManager.MakeDataMark(setting, stmarkSetting, T1, T2, T1Time, T2Time, 0);
                statisticMarks.Add(mark);
            }

            foreach (int markNo in delMarkNos)
            {
                setting.dataMarks.Remove(markNo);
            }

            foreach (DataMark mark in statisticMarks)
            {
                setting.AddMark(mark);
            }
        }

        /// <summary>
        /// Scans all marks for labels whose parsed name is T1 or T2 and returns their data number
        /// and time. A missing mark is returned as -1 and DateTime.MinValue. The scan stops once
        /// both are found, so when a label repeats before that point, the later occurrence wins.
        /// </summary>
        private static void GetStatisticT1T2Mark(DisplaySetting setting,
            out long T1, out DateTime T1Time, out long T2, out DateTime T2Time)
        {
            T1 = -1;
            T2 = -1;
            T1Time = DateTime.MinValue;
            T2Time = DateTime.MinValue;
            string markNo = "";

            foreach (int mark in setting.dataMarks.Keys)
            {
                if (DataMarkHelper.TryParseMarkParam(setting.dataMarks[mark].label, out markNo, out _, out _))
                {
                    if (markNo == "T1")
                    {
                        T1 = setting.dataMarks[mark].dataNo;
                        T1Time = setting.dataMarks[mark].dataTime;
                    }
                    if (markNo == "T2")
                    {
                        T2 = setting.dataMarks[mark].dataNo;
                        T2Time = setting.dataMarks[mark].dataTime;
                    }
                }

                if (T1 >= 0 && T2 >= 0) { break; }
            }
        }
        #endregion

        #region 数式演算
        /// <summary>
        /// Opens the math settings dialog on a clone of mathSetting, so the model changes only when
        /// OK is pressed. It returns at once when there is no raw group or its provider is null.
        /// </summary>
        public void ShowMathSettingPanel(MathTagInfoSettingPanel panel, long cursorA, long cursorB, Action<List<string>, List<double>> updateVariableAction)
        {
            if (rawMonitorGroups.Count <= 0 || rawMonitorGroups[0].DataProvider == null)
            {
                return;
            }

            // endNo is the last data number present, because NextNo is one past it. For example,
            // OriginNo 0 and NextNo 1000 give the range 0 to 999.
            long originNo = rawMonitorGroups[0].DataProvider.OriginNo;
            long endNo = rawMonitorGroups[0].DataProvider.NextNo - 1;

            //复制一份MathSetting进行操作，在OK事件里再重新赋值
            MathSetting s = mathSetting.Clone();

            //未设置计算式的tag进行过滤
            MathConfig config = new MathConfig();
            config.TagList = s.Tags.Where(t => t.IsWorkingTag()).ToList();

            List<string> variableNames = new List<string>();
            List<double> variableValues = new List<double>();

            foreach (Variable variable in s.Values)
            {
                variableNames.Add(variable.Name);
                variableValues.Add(variable.Value);
            }

            // The engine is set up on the raw provider over the cursor range and linked to
            // mathCalc, which the panel receives below. The provider this setup returns is not
            // used here.
            mathEngine.Setup(
                this.dataFiles[0],
                cursorA, cursorB, variableNames, variableValues,
                rawMonitorGroups[0].DataProvider, config, mathCalc, rawMonitorGroups[0].DataProvider.DataNum);

            panel.Setup(mathCalc,
                  rawMonitorGroups[0].DataProvider.Tags,
                  s, originNo, endNo,
                  cursorA, cursorB);

            // On OK, the values in variableValues, the list handed to the engine, are written back
            // into the clone before it becomes mathSetting. The list was filled from the clone's
            // variables, so both line up by index. Math runs only when the new setting has tags.
            // Its completion callback passes the variables to updateVariableAction and raises
            // OnDataProviderReady.
            panel.OKClickEvent = () =>
            {
                for (int i = 0; i < s.Values.Count && i < variableValues.Count; i++)
                {
                    s.Values[i].Value = variableValues[i];
                }

                this.mathSetting = s;

                if (this.mathSetting.Tags.Count > 0)
                {
                    ExecuteMath(mathSetting.StartNo, mathSetting.EndNo,
                        (List<string> vns, List<double> vvs) =>
                        {
                            updateVariableAction?.Invoke(vns, vvs);
                            if (this.OnDataProviderReady != null)
                            {
                                this.OnDataProviderReady(this, null);
                            }
                        }
                      );

                    // The flag is set as soon as math has been started, before the background work
                    // ends, so a close after this point writes the math setting and cache.
                    mathExecuted = true;
                }
            };

            //ShowMathSettingPanel関数でOKを押下した場合同じDialogを再利用しているが、画面上に複数のDialogを表示されています
            //則新しいDialogを開く前に、旧いDialogを閉じる
            if (mathSettingDlg != null)
            {
                mathSettingDlg.Close();
            }

            mathSettingDlg = new CustomDialog(Application.Current.MainWindow, Resource.IDS_MathSetting, false, panel)
            {
                Width = 1024,
                Height = 500,
            };

            panel.Dialog = mathSettingDlg;

            mathSettingDlg.CloseButtonVisible = Visibility.Collapsed;
            mathSettingDlg.Show();
        }

        /// <summary>
        /// Puts the data numbers of the marks labelled T1 and T2 into math variables 0 and 1 and
        /// renames those variables to T1 and T2. A missing mark, or a mark at data number 0 or
        /// below, gives -1. mathSetting.Values must hold at least two entries.
        /// </summary>
        public void UpdateVariableFromMark()
        {
            DisplaySetting setting = GetDisplaySetting();
            DataMark t1Mark = FindMark(setting, "T1").Value;
            DataMark t2Mark = FindMark(setting, "T2").Value;
            this.mathSetting.Values[0].Name = "T1";
            this.mathSetting.Values[1].Name = "T2";

            if (t1Mark.dataNo > 0)
            {
                this.mathSetting.Values[0].Value = t1Mark.dataNo;
            }
            else
            {
                this.mathSetting.Values[0].Value = -1;
            }

            if (t2Mark.dataNo > 0)
            {
                this.mathSetting.Values[1].Value = t2Mark.dataNo;
            }
            else
            {
                this.mathSetting.Values[1].Value = -1;
            }
        }

        /// <summary>
        /// Compares each mark's parsed name, or its raw label when the label does not parse, with
        /// the requested name. Returns the first match in enumeration order, or a default
        /// KeyValuePair when none matches.
        /// </summary>
        public static KeyValuePair<int, DataMark> FindMark(DisplaySetting setting, string mark)
        {
            return setting.dataMarks.Where(m =>
            {
                string markno = "";
                bool isGroupMark = false, isVMark = false;
                if (!DataMarkHelper.TryParseMarkParam(m.Value.label, out markno, out isGroupMark, out isVMark))
                {
                    markno = m.Value.label;
                }
                return markno == mark;
            }).FirstOrDefault();
        }

        /// <summary>
        /// s is null whenever false is returned, including when the entry exists but reads back as
        /// null.
        /// </summary>
        public static bool LoadMathSetting(string path, out MathSetting s)
        {
            bool ret = false;

            if (BlockFileTool.IsFileExistByExtName(path) &&
                BlockFileTool.ReadFileByExtName<MathSetting>(path, out s) && s != null)
            {
                ret = true;
            }
            else
            {
                s = null;
            }

            return ret;
        }

        /// <summary>
        /// Any exception from the write is turned into false, so callers only see the result.
        /// </summary>
        public static bool SaveMathSetting(string path, MathSetting s)
        {
            bool ret = false;

            try
            {
                ret = BlockFileTool.WriteFile(path, s);
            }
            catch
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Returns the live variable list, so changes made by the caller reach mathSetting
        /// directly.
        /// </summary>
        public List<Variable> GetMathVariable()
        {
            return this.mathSetting.Values;
        }

        /// <summary>
        /// Path.ChangeExtension inserts the dot, so rec-1.ptf becomes rec-1.math. The path is empty
        /// when no file is open.
        /// </summary>
        private string MakeMathSettingFilePath()
        {
            string path = "";
            if (dataFiles != null && dataFiles.Count > 0)
            {
                path = Path.ChangeExtension(dataFiles[0], "math");
            }
            return path;
        }

        /// <summary>
        /// Same derivation as the math path, with the extension mark: rec-1.ptf becomes rec-1.mark.
        /// </summary>
        public string MakeMarkSettingFilePath()
        {
            string path = "";
            if (dataFiles != null && dataFiles.Count > 0)
            {
                path = Path.ChangeExtension(dataFiles[0], "mark");
            }
            return path;
        }

        public void ClearMathCacheFile()
        {
            mathEngine.ClearCacheFile();
        }

        /// <summary>
        /// Sends only the tags for which IsWorkingTag holds. Before execution starts,
        /// monitorGroups[0].DataProvider is replaced by the provider returned from
        /// mathEngine.Setup, so group 0 shows the math output while rawMonitorGroups[0] keeps the
        /// source. When no tag is working, nothing runs and postAction is not called.
        /// </summary>
        protected void ExecuteMath(long startNo, long endNo, Action<List<string>, List<double>> postAction)
        {
            MathConfig config = new MathConfig();
            config.TagList = mathSetting.Tags.Where(t => t.IsWorkingTag()).ToList();

            if (config.TagList.Count > 0)
            {
                // Fast mode is used when the first channel carries no data status. It also
                // disables TLOG calculation and makes NA points reuse the previous value.
                mathCalc.FastMode = !rawMonitorGroups[0].DataProvider.GetChannel(0).DataStatusExist;

                List<string> variableNames = new List<string>();
                List<double> variableValues = new List<double>();

                foreach (Variable variable in mathSetting.Values)
                {
                    variableNames.Add(variable.Name);
                    variableValues.Add(variable.Value);
                }

                monitorGroups[0].DataProvider = mathEngine.Setup(
                    this.dataFiles[0],
                    startNo, endNo,
                    variableNames, variableValues,
                    rawMonitorGroups[0].DataProvider, config, mathCalc, rawMonitorGroups[0].DataProvider.DataNum);

                // These engine flags are set after Setup and before the worker starts, so the run
                // uses the FastMode chosen above.
                mathEngine.TLOGCalcEnable = !mathCalc.FastMode;
                mathEngine.NADataUsePreValue = mathCalc.FastMode;

                ExecuteMathAsync(startNo, endNo, variableNames, variableValues, postAction);
            }
        }

        /// <summary>
        /// Runs StartMath, Execute and StopMath in that order on a worker. The worker is passed to
        /// Execute so the engine can report progress through it. postAction receives the same
        /// variable lists this method was given, from the completed handler.
        /// </summary>
        protected void ExecuteMathAsync(long startNo, long endNo, List<string> variableNames, List<double> variableValues, Action<List<string>, List<double>> postAction)
        {
            BackgroundWorker work = new BackgroundWorker();
            work.WorkerReportsProgress = true;
            IBusyIndicator busyIndicator = Application.Current.MainWindow as IBusyIndicator;

            work.DoWork += new DoWorkEventHandler((s, args) =>
            {
                mathEngine.StartMath(false);
                mathEngine.Execute(work, startNo, endNo);
                mathEngine.StopMath();
            });

            work.ProgressChanged += (object sender, ProgressChangedEventArgs e) =>
            {
                if (busyIndicator != null)
                {
                    busyIndicator.UpdateProgressIndicator(e.ProgressPercentage);
                }
            };

            work.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) =>
            {
                if (busyIndicator != null)
                {
                    busyIndicator.HideProgressIndicator();
                }

                if (postAction != null)
                {
                    postAction(variableNames, variableValues);
                }
            };

            if (busyIndicator != null)
            {
                busyIndicator.ShowProgressIndicator("数据演算中...");
            }

            work.RunWorkerAsync();
        }

        /// <summary>
        /// Copies every channel of a file-backed provider into a MemDataProvider with the same
        /// tags, origin, interval and data count. There is one task per channel, and the method
        /// blocks until all have finished. Whether data status exists is taken from channel 0.
        /// Source channels are read as FastChannelData through GetFloatDataList.
        /// </summary>
        protected IDataProvider ConvertDataProvider(IDataProvider provider)
        {
            bool dataStatusExist = provider.GetChannel(0).DataStatusExist;

            IDataProvider fileDataProvider = new MemDataProvider(provider.Tags, provider.OriginNo, provider.OriginTime, provider.Interval,
                provider.DataNum, dataStatusExist, false);

            List<System.Threading.Tasks.Task> tasks = new List<System.Threading.Tasks.Task>();
            for (int i = 0; i < provider.TagNum; i++)
            {
                FastChannelData srcCh = provider.GetChannel(i) as FastChannelData;
                IChannel dstCh = fileDataProvider.GetChannel(i);

                // srcCh and dstCh are declared inside the loop, so each task captures its own pair
                // instead of a shared loop variable.
                System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    List<float> datas = srcCh.GetFloatDataList();
                    dstCh.AppendData(provider.OriginNo, datas);
                    dstCh.CompressData();
                });

                tasks.Add(task);
            }

            System.Threading.Tasks.Task.WaitAll(tasks.ToArray());
            return fileDataProvider;
        }

        /// <summary>
        /// Returns the index of the first tag whose expression starts with post_full, or with
        /// post_half when none does, and -1 when neither appears.
        /// </summary>
        protected static int FindFirstPostMathTag(List<TagConfig> tagList)
        {
            List<int> tagIndex = FindTag(tagList, "post_full");
            if (tagIndex.Count <= 0)
            {
                tagIndex = FindTag(tagList, "post_half");
            }

            int index = -1;
            if (tagIndex.Count > 0)
            {
                index = tagIndex[0];
            }

            return index;
        }

        /// <summary>
        /// The test trims and lower-cases each expression, so leading spaces and upper case still
        /// match the lower-case prefix. Indexes come from IndexOf, which yields the first equal
        /// element in the list.
        /// </summary>
        protected static List<int> FindTag(List<TagConfig> tagList, string prefix)
        {
            List<int> tagIndexes = new List<int>();

            tagList.Where(t => t.expression.ToLower().Trim().StartsWith(prefix)).ToList().ForEach(
            (t) =>
            {
                tagIndexes.Add(tagList.IndexOf(t));
            });

            return tagIndexes;
        }

        #region LVRTレポート
        /// <summary>
        /// Builds a new MathSetting of LVRT expressions from the wiring, the function lists and the
        /// channel list, and makes it current. Only StartNo and EndNo are kept from the old
        /// setting. Tags are filled from index 0 in order. Channel numbers in chNoList are
        /// zero-based and written as C(n+1). s.Tags needs enough slots for every generated tag,
        /// twice as many with extended functions.
        /// </summary>
        public void SetLvrtMathSetting(
            string wiring, string[] funcs, string[] phases, string[] norfuncs, string[] elements, string[] periods,
            List<int> chNoList, EnumValueType valueType, double ratedU = 400, double ratedPhaseU = 230, double ratedP = 6900, double ratedI = 1, bool isExtFunc = false)
        {
            MathSetting s = new MathSetting();
            s.StartNo = mathSetting.StartNo;
            s.EndNo = mathSetting.EndNo;

            this.isExtFunc = isExtFunc;

            // The interval is formatted with the invariant culture, so 0.2 is written with a dot
            // whatever the thread culture is.
            double interval = 1.0;
            if (isExtFunc) { interval = extInterval; }

            int tagIdx = 0;
            if (wiring == "1P2W")
            {
                // For 1P2W only chNoList[0] and chNoList[1] are used, and the first channel
                // appears twice. For example, func U, period P1, channels 0 and 1 and interval 1
                // give U_P1(C1,C2,C1,1), and the tag is named U_P1.
                string namePatternXtX = "{0}_{1}";
                string namePatternP = namePatternXtX + "({2},{3},{4},{5})";
                string namePatternTN = "{0}_{1}_PHASE";
                string namePatternTN2 = "{0}_{1}_{2}";
                string namePatternPY = namePatternTN + "({2},{3},{4},{5})";

                foreach (string period in periods)
                {
                    foreach (string func in funcs)
                    {
                        // In this branch funcs are rated as phase-level values and norfuncs as
                        // line-level values. The three-phase branch uses the opposite pairing.
                        double ratedValue = GetRatedValue(func, wiring, ratedU, ratedPhaseU, ratedP, ratedI, true);
                        string unit = GetUnit(func, valueType);

                        s.Tags[tagIdx].isInUse = true;
                        s.Tags[tagIdx].expression = string.Format(System.Globalization.CultureInfo.InvariantCulture, namePatternP,
                            func, period, "C" + (chNoList[0] + 1).ToString(), "C" + (chNoList[1] + 1).ToString(), "C" + (chNoList[0] + 1).ToString(), interval);
                        // Percent appends a division by the rated value times 100, and per-unit
                        // appends only the division. For example, a rated value of 230 with
                        // Percent adds " / 230 * 100". Actual leaves the expression unchanged.
                        if (valueType == EnumValueType.Percent)
                        {
                            s.Tags[tagIdx].expression += " / " + ratedValue.ToString(System.Globalization.CultureInfo.InvariantCulture) + " * 100";
                        }
                        else if (valueType == EnumValueType.PerUnit)
                        {
                            s.Tags[tagIdx].expression += " / " + ratedValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                        s.Tags[tagIdx].tagInfo = CreateMathTag(tagIdx, string.Format(namePatternXtX, func, period), unit);
                        tagIdx++;
                    }

                    // norfuncs call the _PHASE form of the function with the same channels. The
                    // tag name uses elements[0], for example P_P1_E1.
                    foreach (string func in norfuncs)
                    {
                        double ratedValue = GetRatedValue(func, wiring, ratedU, ratedPhaseU, ratedP, ratedI, false);
                        string unit = GetUnit(func, valueType);

                        s.Tags[tagIdx].isInUse = true;
                        s.Tags[tagIdx].expression = string.Format(System.Globalization.CultureInfo.InvariantCulture, namePatternPY, func, period, "C" + (chNoList[0] + 1).ToString(), "C" + (chNoList[1] + 1).ToString(), "C" + (chNoList[0] + 1).ToString(), interval);
                        if (valueType == EnumValueType.Percent)
                        {
                            s.Tags[tagIdx].expression += " / " + ratedValue.ToString(System.Globalization.CultureInfo.InvariantCulture) + " * 100";
                        }
                        else if (valueType == EnumValueType.PerUnit)
                        {
                            s.Tags[tagIdx].expression += " / " + ratedValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }

                        s.Tags[tagIdx].tagInfo = CreateMathTag(tagIdx, string.Format(namePatternTN2, func, period, elements[0]), unit);
                        tagIdx++;
                    }
                }
            }
            else
            {
                // The three-phase branch reads six channel numbers from chNoList as three pairs,
                // and un reuses the first channel.
                string namePatternXtNx = "{0}_{1}_{2}";
                string namePatternP = namePatternXtNx + "({3},{4},{5},{6},{7},{8},{9},{10})";
                string namePatternTN = "{0}_{1}_PHASE" + "({2},{3},{4},{5})";
                string namePatternTNT = "{0}_{1}_TOTAL" + "({2},{3},{4},{5},{6},{7},{8},{9})";
                string u1p = "C" + (chNoList[0] + 1).ToString();
                string u1n = "C" + (chNoList[1] + 1).ToString();
                string u2p = "C" + (chNoList[2] + 1).ToString();
                string u2n = "C" + (chNoList[3] + 1).ToString();
                string u3p = "C" + (chNoList[4] + 1).ToString();
                string u3n = "C" + (chNoList[5] + 1).ToString();
                string un = "C" + (chNoList[0] + 1).ToString();

                // For 3V3A, three helper tags Ur, Us and Ut are built first from the first two
                // channels, in slots 0 to 2. For example, with u1p C1 and u2p C3, Ur is C1-(C1+C3)
                // / 3. Afterwards u1p to u3p and un point at A1 to A3, the helper tags themselves,
                // and the extended block below also addresses tag i as A(i+1).
                if (wiring == "3V3A")
                {
                    s.Tags[tagIdx].isInUse = true;
                    s.Tags[tagIdx].expression = string.Format("{0}-({1}+{2}) / 3", u1p, u1p, u2p);
                    s.Tags[tagIdx].tagInfo = CreateMathTag(tagIdx, "Ur", "V");
                    tagIdx++;

                    s.Tags[tagIdx].isInUse = true;
                    s.Tags[tagIdx].expression = string.Format("{0}-({1}+{2}) / 3", u2p, u1p, u2p);
                    s.Tags[tagIdx].tagInfo = CreateMathTag(tagIdx, "Us", "V");
                    tagIdx++;

                    s.Tags[tagIdx].isInUse = true;
                    s.Tags[tagIdx].expression = string.Format("-({0}+{1}) / 3", u1p, u2p);
                    s.Tags[tagIdx].tagInfo = CreateMathTag(tagIdx, "Ut", "V");
                    tagIdx++;

                    u1p = "A1";
                    u2p = "A2";
                    u3p = "A3";
                    un = "A1";
                }

                foreach (string period in periods)
                {
                    foreach (string func in funcs)
                    {
                        double ratedValue = GetRatedValue(func, wiring, ratedU, ratedPhaseU, ratedP, ratedI, false);
                        string unit = GetUnit(func, valueType);

                        // One tag is made per function and phase, named func_period_phase, for
                        // example U_P1_L1.
                        foreach (string phase in phases)
                        {
                            s.Tags[tagIdx].isInUse = true;
                            s.Tags[tagIdx].expression = string.Format(
                                System.Globalization.CultureInfo.InvariantCulture, namePatternP,
                                func, period, phase, u1p, u2p, u3p, u1n, u2n, u3n, un, interval);
                            if (valueType == EnumValueType.Percent)
                            {
                                s.Tags[tagIdx].expression += " / " + ratedValue.ToString(System.Globalization.CultureInfo.InvariantCulture) + " * 100";
                            }
                            else if (valueType == EnumValueType.PerUnit)
                            {
                                s.Tags[tagIdx].expression += " / " + ratedValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }

                            s.Tags[tagIdx].tagInfo = CreateMathTag(tagIdx, string.Format(namePatternXtNx, func, period, phase), unit);
                            tagIdx++;
                        }
                    }

                    foreach (string func in norfuncs)
                    {
                        string unit = GetUnit(func, valueType);

                        foreach (string element in elements)
                        {
                            // Rating for norfuncs is per element. For P, S and Q, an element other
                            // than Sigma gets ratedP / 3.
                            double ratedValue = GetRatedValue(func, wiring, ratedU, ratedPhaseU, ratedP, ratedI, true, element);

                            string expression = "";
                            // E1, E2 and E3 select their channel pair, and any other element name
                            // keeps the E1 pair. Sigma uses the _TOTAL form with all three pairs.
                            if (element != "Sigma")
                            {
                                string up = u1p;
                                string un2 = u1n;

                                if (element == "E1")
                                {
                                    up = u1p;
                                    un2 = u1n;
                                }
                                else if (element == "E2")
                                {
                                    up = u2p;
                                    un2 = u2n;
                                }
                                else if (element == "E3")
                                {
                                    up = u3p;
                                    un2 = u3n;
                                }

                                expression = string.Format(System.Globalization.CultureInfo.InvariantCulture, namePatternTN, func, period, up, un2, un, interval);
                            }
                            else
                            {
                                expression = string.Format(System.Globalization.CultureInfo.InvariantCulture, namePatternTNT, func, period, u1p, u1n, u2p, u2n, u3p, u3n, un, interval);
                            }

                            s.Tags[tagIdx].isInUse = true;
                            s.Tags[tagIdx].expression = expression;

                            if (valueType == EnumValueType.Percent)
                            {
                                s.Tags[tagIdx].expression += " / " + ratedValue.ToString(System.Globalization.CultureInfo.InvariantCulture) + " * 100";
                            }
                            else if (valueType == EnumValueType.PerUnit)
                            {
                                s.Tags[tagIdx].expression += " / " + ratedValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }

                            s.Tags[tagIdx].tagInfo = CreateMathTag(tagIdx, string.Format(namePatternXtNx, func, period, element), unit);
                            tagIdx++;
                        }
                    }
                }
            }

            if (isExtFunc)
            {
                int startIndex = 0;
                if (wiring == "3V3A")
                {
                    startIndex = 3;
                }
                for (int i = startIndex; i < tagIdx; i++)
                {
                    // The period is the second underscore-separated part of the source tag's name,
                    // taken only when the name has more than two parts. A 1P2W func tag such as
                    // U_P1 has two parts, so its period stays empty.
                    string period = "";
                    string[] nameParts = s.Tags[i].tagInfo.tagNo.Split('_');
                    if (nameParts.Length > 2)
                    {
                        period = nameParts[1];
                    }

                    // Each extended tag is written right after the last normal tag. Its slot is
                    // tagIdx + i - startIndex, so the three 3V3A helper tags are skipped. For
                    // example, with tagIdx 12 and startIndex 3, tag 3 is copied to slot 12 and tag
                    // 11 to slot 20. The copy needs its own index and math channel number, so it
                    // does not collide with its source.
                    s.Tags[tagIdx + i - startIndex] = s.Tags[i].Clone();
                    s.Tags[tagIdx + i - startIndex].tagInfo.index = (short)(tagIdx + i - startIndex);
                    s.Tags[tagIdx + i - startIndex].tagInfo.tagNo += "_A";
                    s.Tags[tagIdx + i - startIndex].expression =
                        "POST_" + period + "(A" + ((i + 1).ToString() + ",T1,T2)");
                    s.Tags[tagIdx + i - startIndex].tagInfo.channelInfo.no = TagConfig.MakeMathChNo(s.Tags[tagIdx + i - startIndex].tagInfo.index);
                }
            }

            this.mathSetting = s;
        }

        /// <summary>
        /// Picks the divisor used for percent and per-unit values. For phase-level values, U uses
        /// ratedPhaseU, currents use ratedI, and P, S and Q use ratedP, or ratedP / 3 unless the
        /// element is Sigma or the wiring is 1P2W. For line-level values, U uses ratedU. Other
        /// functions get 1. For example, ratedP 6900 for element E2 under three-phase wiring gives
        /// 2300.
        /// </summary>
        private double GetRatedValue(string func,
            string wiring, double ratedU, double ratedPhaseU, double ratedP, double ratedI,
            bool isSinglePhaseFunc = false, string eleNo = "")
        {
            double ratedValue = 100;

            if (isSinglePhaseFunc)
            {
                if (func == "U")
                {
                    ratedValue = ratedPhaseU;
                }
                else if (func == "P" || func == "S" || func == "Q")
                {
                    if (eleNo == "Sigma" || wiring == "1P2W")
                    {
                        ratedValue = ratedP;
                    }
                    else
                    {
                        ratedValue = ratedP / 3.0;
                    }
                }
                else if (func == "I" || func == "IP" || func == "IQ")
                {
                    ratedValue = ratedI;
                }
                else
                {
                    ratedValue = 1;
                }
            }
            else
            {
                if (func == "U")
                {
                    ratedValue = ratedU;
                }
                else if (func == "P" || func == "S" || func == "Q")
                {
                    ratedValue = ratedP;
                }
                else if (func == "IP" || func == "IQ" || func == "I")
                {
                    ratedValue = ratedI;
                }
                else
                {
                    ratedValue = 1;
                }
            }

            return ratedValue;
        }

        /// <summary>
        /// Percent forces % and per-unit forces an empty unit, whatever the function. An unknown
        /// function under Actual also gets an empty unit.
        /// </summary>
        private static string GetUnit(string func, EnumValueType valueType = EnumValueType.Actual)
        {
            string unit = "";
            if (func == "U")
            {
                unit = "V";
            }
            else if (func == "P")
            {
                unit = "W";
            }
            else if (func == "Q")
            {
                unit = "var";
            }
            else if (func == "S")
            {
                unit = "VA";
            }
            else if (func == "IP" || func == "IQ" || func == "I")
            {
                unit = "A";
            }

            if (valueType == EnumValueType.Percent)
            {
                unit = "%";
            }
            else if (valueType == EnumValueType.PerUnit)
            {
                unit = "";
            }

            return unit;
        }

        /// <summary>
        /// Builds the tag info for math tag tagIndex. Its index and device channel number both
        /// equal tagIndex, its channel number comes from TagConfig.MakeMathChNo, it has 6 decimals,
        /// and all range fields are fixed at -500 to 500. All four alarm slots are set to 0.
        /// </summary>
        private static TagInfo CreateMathTag(int tagIndex, string chName, string unit)
        {
            TagInfo tagInfo = new TagInfo
            {
                index = (short)tagIndex,
                devIndex = 0,
                devChNo = tagIndex,
                dataType = 0x0404,
                decimalPoint = 6,
                tagNo = chName,
                tagComment = chName,
                channelInfo = new ChannelInfo
                {
                    no = TagConfig.MakeMathChNo(tagIndex),
                    type = 0x0104,
                    decimalPoint = 6,
                    min = -500,
                    max = 500,
                    origMin = -500,
                    origMax = 500,
                    rangeMin = -500,
                    rangeMax = 500,
                    tagNo = chName,
                    tagComment = chName,
                    unit = unit,
                    alarmTypes = new short[4],
                    alarmValues = new double[4],
                }
            };

            for (int i = 0; i < 4; i++)
            {
                tagInfo.channelInfo.alarmTypes[i] = 0;
                tagInfo.channelInfo.alarmValues[i] = 0;
            }

            return tagInfo;
        }

        /// <summary>
        /// Splits a tag comment on underscores. phaseCount 1 needs exactly two parts (func, period)
        /// and phaseCount 3 exactly three (func, period, phase). Any other combination leaves all
        /// three outputs empty. For example, U_P1_L1 with phaseCount 3 gives U, P1 and L1.
        /// </summary>
        private static void GetTagInfo(int phaseCount, string tagComment, out string func, out string phase, out string period)
        {
            func = "";
            phase = "";
            period = "";

            if (!string.IsNullOrWhiteSpace(tagComment))
            {
                try
                {
                    string[] ss = tagComment.Split('_');

                    if (phaseCount == 1 && ss.Length == 2)
                    {
                        func = ss[0];
                        period = ss[1];
                    }
                    else if (phaseCount == 3 && ss.Length == 3)
                    {
                        func = ss[0];
                        period = ss[1];
                        phase = ss[2];
                    }
                }
                catch
                {
                }
            }
        }

        #region LVRTレポートを出力
        /// <summary>
        /// LVRTレポートを出力
        /// </summary>
        public bool MakeLVRTReport(ReportSetting setting, int groupNo, DateTime cursorA, DateTime cursorB, bool makeCursorData, bool makeStatisticData, System.Globalization.CultureInfo culture)
        {
            // The T1 and T2 marks and provider 0 are read on the calling thread before the report
            // thread starts, and the thread works with these values. The steps otherwise match
            // MakeReport, with statistic mark data added after the alarms.
            long T1 = -1;
            long T2 = -1;
            DateTime T1Time = DateTime.MinValue;
            DateTime T2Time = DateTime.MinValue;
            DisplaySetting displaySetting = GetDisplaySetting();
            IDataProvider provider = GetDataProvider();

            GetStatisticT1T2Mark(displaySetting, out T1, out T1Time, out T2, out T2Time);

            IBusyIndicator busyIndicator = Application.Current.MainWindow as IBusyIndicator;
            Thread reportThread = new Thread(new ThreadStart(() =>
            {
                ReportErrorCode errorCode = ReportErrorCode.Success;

                LVRTReportMaker reportMaker = new LVRTReportMaker();

                reportMaker.Setup(setting, groupNo);

                errorCode = reportMaker.PreMakeReport();
                if (errorCode == ReportErrorCode.Success)
                {
                    busyIndicator.UpdateProgressIndicator(10);

                    reportMaker.MakeReportInfoData();
                    reportMaker.MakeReportTrendImageData("trend.png");
                    reportMaker.MakeReportChannelSettingData();

                    busyIndicator.UpdateProgressIndicator(20);
                    reportMaker.MakeCurosrData(makeCursorData);

                    List<StatisticResult> statisticDatas = null;
                    if (makeStatisticData)
                    {
                        //同步调用统计数据
                        GenerateStatisticSync(groupNo, cursorA, cursorB, out statisticDatas, null);
                    }

                    reportMaker.MakeDataStatisticData(statisticDatas, GetLabelMode(), GetTimeMode());

                    busyIndicator.UpdateProgressIndicator(60);

                    if (alarms == null)
                    {
                        LoadAlarmsSync(null);
                    }

                    reportMaker.MakeAlarmData(alarms, GetLabelMode(), GetTimeMode());

                    // The statistic marks are written into the report object for the T1 to T2
                    // range. A missing mark is passed on as -1.
                    smarkMgr.MakeReportData(reportMaker.GetReportObj(), provider, T1, T2);

                    busyIndicator.UpdateProgressIndicator(90);
                    errorCode = reportMaker.PostMakeReport();
                    busyIndicator.UpdateProgressIndicator(100);
                }

                if (busyIndicator != null)
                {
                    busyIndicator.HideProgressIndicator();
                }

                if (errorCode != ReportErrorCode.Success)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)delegate
                    {
                        MessageDialog.ShowError(
                            Application.Current.MainWindow,
                            ConvertReportErrorCode(errorCode),
                            ReportMaker.ReportOutputFilePath);
                    });
                }
            }));
            reportThread.CurrentCulture = culture;
            reportThread.CurrentUICulture = culture;
            reportThread.SetApartmentState(ApartmentState.STA);

            if (busyIndicator != null)
            {
                busyIndicator.ShowProgressIndicator(Resource.IDS_MakeReport);
            }
            reportThread.Start();

            return true;
        }
        #endregion

        /// <summary>
        /// Stores the LVRT parameters in fields and submits them to LvrtSetting, which
        /// CloseDataFile later writes as the .lvrt entry. It does not build math expressions;
        /// SetLvrtMathSetting does that.
        /// </summary>
        public void SetLVRTSetting(
            string wiring, string[] funcs, string[] phases, string[] norfuncs, string[] elements,
            string[] periods, List<int> chNoList, EnumValueType valueType,
            double ratedU = 400, double ratedPhaseU = 230, double ratedP = 69000, double ratedI = 1, bool isExtFunc = false)
        {
            this.wiring = wiring;
            this.funcs = funcs;
            this.phases = phases;
            this.periods = periods;
            this.chNoList = chNoList;
            this.valueType = valueType;

            this.ratedU = ratedU;
            this.ratedPhaseU = ratedPhaseU;
            this.ratedP = ratedP;
            this.ratedI = ratedI;

            this.elements = elements;
            this.norfuncs = norfuncs;

            this.isExtFunc = isExtFunc;
            LvrtSetting.Submit(isExtFunc, wiring, funcs, phases, norfuncs, elements, periods, chNoList, valueType, ratedU, ratedPhaseU, ratedP);
        }
        #endregion
        #endregion


        #region 数据读取
        /// <summary>
        /// LVRT parameters stored by SetLVRTSetting. isExtFunc is also set by SetLvrtMathSetting.
        /// </summary>
        private string wiring;
        private string[] funcs;
        private string[] phases;
        private string[] periods;
        private string[] elements;
        private string[] norfuncs;
        private List<int> chNoList;
        private EnumValueType valueType;
        private bool isExtFunc = false;
        private double ratedU = 400;
        private double ratedPhaseU = 230;
        private double ratedP = 1000;
        private double ratedI = 2.5;

        /// <summary>
        /// Creates one reader, provider and display setting per file, in dataFiles order, and stops
        /// at the first failure. A missing file gives FailedToOpenFile. No reader for the
        /// extension, or a failed open, gives ProviderReadFileFailed. Groups built before the
        /// failure stay in monitorGroups.
        /// </summary>
        protected ErrorCode ConstructHistoryDataProvider()
        {
            monitorGroups = new List<SMonitorGroupInfo>();
            fileReaders = new List<IDataFileReader>();
            CurrentFiles.Clear();

            ErrorCode errorCode = ErrorCode.Success;
            deviceSerialNo = string.Empty;

            for (int i = 0; i < dataFiles.Count && errorCode == ErrorCode.Success; i++)
            {
                if (File.Exists(dataFiles[i]))
                {
                    IDataFileReader fileReader = this.MakeFileReader(dataFiles[i]);

                    if (fileReader != null)
                    {
                        fileReaders.Add(fileReader);

                        if (fileReader.OpenDataFile(dataFiles[i]))
                        {
                            errorCode = ErrorCode.Success;

                            DisplaySetting setting = fileReader.GetDisplaySetting();
                            IDataProvider provider = fileReader.GetDataProvider();
                            this.deviceSerialNo = fileReader.DeviceSerialNo;

                            if (setting != null)
                            {
                                // New settings take the model's current label and time modes, so
                                // all groups show the same.
                                setting.labelMode = this.labelMode;
                                setting.timeMode = this.timeMode;

                                // The view starts at the newest data here. A saved .pts position
                                // may replace it in OpenDataFiles.
                                UpdateViewStartDataNo(setting, provider);
                            }

                            CurrentFiles.Add(dataFiles[i]);

                            FileInfo fileInfo = new FileInfo(dataFiles[i]);
                            // The group number is parsed from the file name. A missing or
                            // non-positive number becomes 1, so a single unnumbered file is group
                            // 1.
                            ParseFileName(fileInfo.Name, out _, out _, out int monitorGroupNo, out _);
                            if (monitorGroupNo <= 0) { monitorGroupNo = 1; }

                            SMonitorGroupInfo group = new SMonitorGroupInfo
                            {
                                DataProvider = provider,
                                DisplaySetting = setting,
                                MonitorGroupNo = monitorGroupNo
                            };
                            monitorGroups.Add(group);
                        }
                        else
                        {
                            errorCode = ErrorCode.ProviderReadFileFailed;
                        }
                    }
                    else
                    {
                        errorCode = ErrorCode.ProviderReadFileFailed;
                    }
                }
                else
                {
                    errorCode = ErrorCode.FailedToOpenFile;
                }
            }

            return errorCode;
        }

        /// <summary>
        /// Loads every reader's data blocks on a worker. postLoadAction runs from the completed
        /// handler only when all loads succeeded; otherwise an error dialog is shown and
        /// postLoadAction is skipped. Everything in OpenDataFiles after construction depends on
        /// this order.
        /// </summary>
        protected void ExecAllDataAction(Action postLoadAction)
        {
            string tip = Resource.IDS_LoadDataBlock;
            BackgroundWorker work = new BackgroundWorker();
            work.WorkerReportsProgress = true;
            IBusyIndicator busyIndicator = Application.Current.MainWindow as IBusyIndicator;

            work.DoWork += (object s, DoWorkEventArgs args) =>
            {
                if (busyIndicator != null)
                {
                    busyIndicator.ShowProgressIndicator(tip);
                }

                args.Result = LoadAllDataBlock(work);

                if (busyIndicator != null)
                {
                    busyIndicator.HideProgressIndicator();
                }
            };

            work.ProgressChanged += (object sender, ProgressChangedEventArgs e) =>
            {
                if (busyIndicator != null)
                {
                    busyIndicator.UpdateProgressIndicator(e.ProgressPercentage);
                }
            };

            work.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) =>
            {
                if ((bool)args.Result == false)
                {
                    MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.FailedToLoadData);
                }
                else
                {
                    if (postLoadAction != null)
                    {
                        postLoadAction();
                    }
                }
            };

            work.RunWorkerAsync();
        }

        /// <summary>
        /// Takes the given list as dataFiles and clears it when construction fails, so
        /// CloseDataFile and the path helpers then see no open file.
        /// </summary>
        private ErrorCode OpenDataFile(List<string> files)
        {
            dataFiles = files;
            ErrorCode ret = OpenDataFiles();
            if (ret != ErrorCode.Success)
            {
                dataFiles.Clear();
            }
            return ret;
        }

        /// <summary>
        /// Works in two phases. Providers are built synchronously, and the returned code reflects
        /// only that. The rest runs after all blocks have loaded. The first file's block file is
        /// opened, display settings are restored, alarms are reset and raw providers prepared.
        /// Marks, ISP, LVRT and math are loaded, and OnDataProviderReady is raised. The block file
        /// is then closed without writing.
        /// </summary>
        private ErrorCode OpenDataFiles()
        {
            ErrorCode errorCode = ConstructHistoryDataProvider();

            if (errorCode == ErrorCode.Success && monitorGroups != null && monitorGroups.Count > 0)
            {
                ExecAllDataAction(() =>
                {
                    BlockFileTool.OpenExistFile(dataFiles[0]);

                    if (dataFiles.Count > 0)
                    {
                        DisplaySetting setting;

                        //先读模数据内保存的表示条件
                        setting = new DisplaySetting(50, DataHelper.NUM_WavePerGroup);
                        // A .pts entry of the first file takes priority. Only when it cannot be
                        // read is the reader's own setting used, with the model's modes applied.
                        if (LoadDisplaySetting(setting, dataFiles[0]))
                        {
                            setting.autoX = false;
                            if (ActiveMode)//若为Active模式，则不打开pts内保存的数据，直接采用文件内的数据
                            {
                                UpdateViewStartDataNo(setting, GetDataProvider());
                            }

                            int monitorGroupNo = GetMonitorGroupNoFromFileName(dataFiles[0]);
                            // The restored setting is put into group 0 and into the group whose
                            // number matches the file name. For a list sorted by group number
                            // these are normally the same group.
                            if (monitorGroups.Count > 0)
                            {
                                monitorGroups[0].DisplaySetting = setting;
                            }

                            var matches = monitorGroups.Where(i => i.MonitorGroupNo == monitorGroupNo);
                            if (matches != null)
                            {
                                var matchedGroup = matches.ToList().First();
                                if (matchedGroup != null)
                                {
                                    matchedGroup.DisplaySetting = setting;
                                }
                            }

                        }
                        else if (fileReaders != null && fileReaders.Count > 0)//再读文件代入的表示条件
                        {
                            setting = fileReaders[0].GetDisplaySetting();
                            if (setting != null)
                            {
                                setting.labelMode = this.labelMode;
                                setting.timeMode = this.timeMode;

                                int monitorGroupNo = GetMonitorGroupNoFromFileName(dataFiles[0]);
                                var matches = monitorGroups.Where(i => i.MonitorGroupNo == monitorGroupNo);
                                if (matches != null)
                                {
                                    var matchedGroup = matches.ToList().First();
                                    if (matchedGroup != null)
                                    {
                                        matchedGroup.DisplaySetting = setting;
                                    }
                                }
                            }
                        }
                    }

                    // Later files are restored only from their own .pts entries. A file without
                    // one keeps the setting its reader supplied during construction.
                    for (int i = 1; i < dataFiles.Count; i++)
                    {
                        DisplaySetting setting = new DisplaySetting(50, 50);
                        if (LoadDisplaySetting(setting, dataFiles[i]))
                        {
                            if (ActiveMode)//若为Active模式，则不打开pts内保存的数据，直接采用文件内的数据
                            {
                                UpdateViewStartDataNo(setting, GetDataProvider(i));
                            }

                            int monitorGroupNo = GetMonitorGroupNoFromFileName(dataFiles[i]);
                            if (monitorGroups.Count > i)
                            {
                                monitorGroups[i].DisplaySetting = setting;
                            }

                            var matches = monitorGroups.Where(g => g.MonitorGroupNo == monitorGroupNo);
                            if (matches != null)
                            {
                                var matchedGroup = matches.ToList().First();
                                if (matchedGroup != null)
                                {
                                    matchedGroup.DisplaySetting = setting;
                                }
                            }
                        }
                    }

                    // Cached alarms are dropped, so the next LoadAlarms or report reloads them for
                    // the files just opened.
                    if (errorCode == ErrorCode.Success && alarms != null)
                    {
                        alarms.Clear();
                        alarms = null;
                    }

                    // WVF and WDF providers are copied into memory for math, and alarm display is
                    // turned off for those groups. monitorGroups keeps the file-backed provider
                    // until math replaces provider 0.
                    rawMonitorGroups = new List<SMonitorGroupInfo>();
                    for (int i = 0; i < monitorGroups.Count; i++)
                    {
                        IDataProvider provider = monitorGroups[i].DataProvider;
                        if (provider is WVFFileDataProvider || provider is WDFFileDataProvider)
                        {
                            provider = ConvertDataProvider(provider);
                            monitorGroups[i].DisplaySetting.showAlarm = false;
                        }

                        rawMonitorGroups.Add(
                        new SMonitorGroupInfo
                        {
                            MonitorGroupNo = monitorGroups[i].MonitorGroupNo,
                            DataProvider = provider,
                            DisplaySetting = monitorGroups[i].DisplaySetting
                        });
                    }

                    LoadStatisticMarkSetting();

                    //読み込みISP設定
                    LoadISPSetting(dataFiles[0]);

                    //LVRT設定ファイル
                    if (!LoadLVRTSetting(dataFiles[0]) && !string.IsNullOrEmpty(ISPSetting))
                    {
                        LvrtSetting.GetLvrtSetting(ISPSetting);
                    }

                    // When no cache entry exists, LoadMathCacheFile clears the engine's cache, so
                    // results cached for an earlier recording are dropped.
                    LoadMathCacheFile();
                    MathSetting s;
                    if (LoadMathSetting(MakeMathSettingFilePath(), out s))
                    {
                        mathSetting = s;
                        // Stored math runs only when some tag has an expression.
                        // OnDataProviderReady then fires after the math worker completes;
                        // otherwise it fires at once.
                        if (mathSetting.Tags.Where(t => !string.IsNullOrEmpty(t.expression)).Count() > 0)
                        {
                            ExecuteMath(mathSetting.StartNo, mathSetting.EndNo,
                                (List<string> vns, List<double> vvs) =>
                                {
                                    OnDataProviderReady?.Invoke(this, null);
                                }
                              );
                        }
                        else
                        {
                            OnDataProviderReady?.Invoke(this, null);
                        }
                    }
                    else
                    {
                        mathSetting = new MathSetting();
                        OnDataProviderReady?.Invoke(this, null);
                    }

                    // Math run during loading does not count as an edit, so closing rewrites the
                    // .math entry only after the panel's OK has been used.
                    mathExecuted = false;

                    // Closes the block file opened at the start of this callback, passing false,
                    // while CloseDataFile passes true after its writes.
                    BlockFileTool.Close(false);
                });
            }

            return errorCode;
        }

        /// <summary>
        /// Sets each used group's view start from the last data number, NextNo - 1. A positive
        /// dataPerLine divides by it, a negative one multiplies by its magnitude, and zero uses the
        /// number as it is. For example, NextNo 1001 with dataPerLine 10 gives 100, and with -4
        /// gives 4000. A null provider leaves every group unchanged.
        /// </summary>
        private void UpdateViewStartDataNo(DisplaySetting setting, IDataProvider dataProvider)
        {
            for (int i = 0; i < setting.groups.Length; i++)
            {
                if (dataProvider == null)
                {
                    continue;
                }

                GroupSetting group = setting.groups[i];
                if (group.use)
                {
                    if (group.dataPerLine > 0)
                    {
                        setting.groups[i].viewStartDataNo = ((dataProvider.NextNo - 1) / group.dataPerLine);
                    }
                    else if (group.dataPerLine < 0)
                    {
                        setting.groups[i].viewStartDataNo = ((dataProvider.NextNo - 1) * -(group.dataPerLine));
                    }
                    else
                    {
                        setting.groups[i].viewStartDataNo = (dataProvider.NextNo - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Stops at the first reader that fails. Each reader gets its own index and the reader
        /// count along with the worker.
        /// </summary>
        private bool LoadAllDataBlock(BackgroundWorker work)
        {
            bool ret = true;

            for (int i = 0; i < fileReaders.Count && ret; i++)
            {
                ret = fileReaders[i].LoadAllDataBlock(work, i, fileReaders.Count);
            }

            return ret;
        }

        /// <summary>
        /// Finds the requesting provider's group by reference and reads the file with the same
        /// index. Returns false when the provider is not in monitorGroups, the path is empty or
        /// missing, or the read fails. start and end are passed by reference, so ReadScanData may
        /// change the range.
        /// </summary>
        private bool OnReqBlockData(object sender, ref long start, ref long end, out byte[] data)
        {
            data = null;

            IDataProvider provider = sender as IDataProvider;

            int index = monitorGroups.FindIndex(
                (SMonitorGroupInfo g) =>
                {
                    return (g.DataProvider == provider);
                });

            ErrorCode ret = ErrorCode.OtherException;
            if (index >= 0 && index < dataFiles.Count)
            {
                if (dataFiles[index].Length > 0 && File.Exists(dataFiles[index]))
                {
                    ret = DataFileAccess.ReadScanData(dataFiles[index], ref start, ref end, out data);
                }
                else
                {
                    ret = ErrorCode.FailedToOpenFile;
                }
            }

            return (ret == ErrorCode.Success);
        }

        /// <summary>
        /// 导出CSV
        /// </summary>
        protected bool SaveCSVDataFileAsync(
                string path, bool exportFileHeader, bool exportAlarm,
                string softwareName, string versionNo, int groupNo,
                DateTime start, DateTime end)
        {
            // Always returns true. A failure shows up only as the error dialog raised by the
            // completed handler.
            string tip = Resource.IDS_SaveDataBlock;
            BackgroundWorker work = new BackgroundWorker();
            work.WorkerReportsProgress = true;
            IBusyIndicator busyIndicator = Application.Current.MainWindow as IBusyIndicator;

            work.DoWork += (object s, DoWorkEventArgs args) =>
            {
                if (busyIndicator != null)
                {
                    busyIndicator.ShowProgressIndicator(tip);
                }

                args.Result =
                    SaveCSVDataFile(
                        work, path, exportFileHeader, exportAlarm,
                        softwareName, versionNo, groupNo, start, end);

                if (busyIndicator != null)
                {
                    busyIndicator.HideProgressIndicator();
                }
            };

            work.ProgressChanged += (object sender, ProgressChangedEventArgs e) =>
            {
                if (busyIndicator != null)
                {
                    busyIndicator.UpdateProgressIndicator(e.ProgressPercentage);
                }
            };

            work.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) =>
            {
                if ((bool)args.Result == false)
                {
                    MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.FailedToSaveCsv);
                }
            };

            work.RunWorkerAsync();

            return true;
        }
        /// <summary>
        /// Builds an export list per group and writes one CSV for each group that has any channel.
        /// groupNo -1 takes every used group whose channels pass CheckGroupChannels; otherwise only
        /// that group index of each file is used. A wave is exported when it is in use and its
        /// channel number matches a tag of the provider. Progress counts against the data total of
        /// all groups.
        /// </summary>
        private bool SaveCSVDataFile(
            BackgroundWorker work,
                string path, bool exportFileHeader, bool exportAlarm,
                string softwareName, string versionNo, int groupNo,
                DateTime start, DateTime end)
        {
            bool ret = true;
            long totalDataNum = GetTotalDataNum();
            long processDataNum = 0;

            FileInfo fi = new FileInfo(path);
            string name = path.Substring(0, path.IndexOf(fi.Extension));

            if (monitorGroups != null)
            {
                int index = 0;
                for (int i = 0; i < monitorGroups.Count && ret; i++)
                {
                    List<ExportSetting> settings = new List<ExportSetting>();
                    IDataProvider provider = monitorGroups[i].DataProvider;

                    if (groupNo == -1)
                    {
                        for (int j = 0; j < monitorGroups[i].DisplaySetting.groups.Length; j++)
                        {
                            GroupSetting g = monitorGroups[i].DisplaySetting.groups[j];
                            if (g.use && DisplaySettingHelper.CheckGroupChannels(provider, monitorGroups[i].DisplaySetting, j))
                            {
                                WaveSetting[] ws = monitorGroups[i].DisplaySetting.groups[j].waves;

                                for (int k = 0; k < ws.Length; k++)
                                {
                                    WaveSetting w = ws[k];
                                    if (w.use && w.logicalChNo >= 0)
                                    {
                                        TagInfo tag = provider.Tags.Where(t => t.channelInfo.no == w.logicalChNo).FirstOrDefault();
                                        if (tag != null)
                                        {
                                            settings.Add(new ExportSetting
                                            {
                                                GroupName = g.groupName,
                                                Index = (int)w.index,
                                                Channel = (int)w.logicalChNo
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        GroupSetting g = monitorGroups[i].DisplaySetting.groups[groupNo];
                        if (g.use && DisplaySettingHelper.CheckGroupChannels(provider, monitorGroups[i].DisplaySetting, groupNo))
                        {
                            WaveSetting[] ws = g.waves;

                            for (int j = 0; j < ws.Length; j++)
                            {
                                WaveSetting w = ws[j];
                                if (w.use && w.logicalChNo >= 0)
                                {
                                    TagInfo tag = provider.Tags.Find((TagInfo t) => { return t.channelInfo.no == w.logicalChNo; });
                                    if (tag != null)
                                    {
                                        settings.Add(new ExportSetting
                                        {
                                            GroupName = g.groupName,
                                            Index = (int)w.index,
                                            Channel = (int)w.logicalChNo
                                        });
                                    }
                                }
                            }
                        }
                    }

                    // A group with nothing to export is skipped and takes no file number. With
                    // three groups where the second exports nothing, the files are out-1.csv and
                    // out-2.csv.
                    if (settings.Count == 0) { continue; }

                    string filePath = name + "-" + (index + 1).ToString() + fi.Extension;
                    index++;
                    if (monitorGroups.Count == 1) { filePath = name + fi.Extension; }

                    ret = SaveCSVDataFile(
                                work, provider, processDataNum, totalDataNum, filePath,
                                exportFileHeader, exportAlarm,
                                softwareName, versionNo, start, end, settings);
                    // The full data count of the group is added, not just the exported range, so
                    // later groups start their progress from the share of the groups already
                    // handled.
                    processDataNum += provider.DataNum;
                }
            }

            return ret;
        }
        /// <summary>
        /// Writes one CSV for the provider over the time range clamped to the data, taking every
        /// exportDataStep-th point. Any exception closes the writer, logs the failure and returns
        /// false.
        /// </summary>
        private bool SaveCSVDataFile(
            BackgroundWorker work,
            IDataProvider provider, long processDataNum, long totalDataNum, string path,
            bool exportFileHeader = true, bool exportAlarm = false,
            string softwareName = "", string versionNo = "",
            DateTime startTime = new DateTime(), DateTime endTime = new DateTime(),
            List<ExportSetting> settings = null)
        {
            bool ret = false;
            CSVWriter writer = null;

            try
            {
                int exportDataStep = 1;
                // The step comes from the CSVStep application setting. A missing or non-numeric
                // value gives 1, which exports every point.
                string step = System.Configuration.ConfigurationManager.AppSettings["CSVStep"];
                if (!int.TryParse(step, out exportDataStep))
                {
                    exportDataStep = 1;
                }

                long startNo;
                long endNo;

                DateTime originTime = provider.OriginTime;
                DateTime lastTime;
                provider.GetTime(provider.NextNo - 1, out lastTime);
                // The requested times are clamped to the first and last stored times before they
                // are turned into data numbers.
                startTime = startTime >= originTime ? startTime : originTime;
                endTime = endTime <= lastTime ? endTime : lastTime;

                startNo = provider.GetDataNo(startTime);
                endNo = provider.GetDataNo(endTime);

                // A negative end number from GetDataNo is replaced by the last data number.
                if (endNo < 0)
                {
                    endNo = provider.NextNo - 1;
                }

                // The row count rounds up. For example, 10 points with step 3 give 10 / 3 = 3,
                // plus 1, so 4 rows: startNo, +3, +6 and +9.
                long dataNum = (endNo - startNo + 1) / exportDataStep;

                if (endNo >= startNo && (endNo - startNo + 1) % exportDataStep != 0)
                {
                    dataNum++;
                }

                writer = new CSVWriter(
                    new CSVFileSetting
                    {
                        StartTime = startTime,
                        EndTime = endTime,
                        Interval = provider.Interval * exportDataStep,
                    }
                );

                writer.Open(path);

                writer.SoftwareName = softwareName;
                writer.SoftwareVersion = versionNo;
                writer.FileHeaderOutput = exportFileHeader;
                writer.AlarmDataOutput = exportAlarm;

                writer.WriteHeader(provider, dataNum, settings);

                int lastProcess = 0;

                for (long i = startNo; i <= endNo; i += exportDataStep)
                {
                    writer.AppendOneData(provider, i, settings);

                    // The percentage adds the points of earlier groups to this loop's position and
                    // divides by the overall total. It is reported only when it rises, so there is
                    // not one report per point. For example, 1000 earlier points and 1000 here out
                    // of 4000 give 50.
                    int process = (int)((i - startNo + 1 + processDataNum) * 100 / totalDataNum);
                    if (process > lastProcess)
                    {
                        lastProcess = process;
                        work.ReportProgress(lastProcess);
                    }
                }

                writer.Close();
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
                // The file is not left open; closing can fail for the same reason as the export.
                try { writer?.Close(); } catch (Exception) { }
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Failed to export csv file");
            }

            return ret;
        }
        #endregion

        #region 获取文件信息
        /// <summary>
        /// Returns the chosen file plus every file in the same folder whose extension contains ptf,
        /// whose parsed name, postfix and file index match the chosen file, and whose stored id
        /// equals the chosen file's id. The result is sorted by monitor group number. When the
        /// chosen file's info cannot be read, only that file is returned.
        /// </summary>
        private List<string> GetDataFiles(string dataFile)
        {
            List<string> ret = new List<string>();

            ret.Add(dataFile);

            List<TagInfo> tags = null;
            long originNo = -1;
            DateTime originTime = DateTime.MinValue;
            double interval = 1.0;
            int scanInterval = 0;
            DisplaySetting setting;
            Guid id;
            string appProperty;
            FileInfo selectedFile = new FileInfo(dataFile);
            if (DataFileAccess.ReadDataFileInfo(dataFile, out tags, out originNo, out originTime, out interval, out scanInterval, out setting, out id, out appProperty) == ErrorCode.Success)
            {
                List<string> files = Directory.GetFiles(Path.GetDirectoryName(dataFile)).ToList().FindAll(
                    (string file) =>
                    {
                        bool match = false;
                        FileInfo fi = new FileInfo(file);

                        match = fi.Extension.Contains("ptf");

                        if (match)
                        {
                            string name, postfix;
                            int monitorGroupNo, fileIndex;
                            ParseFileName(fi.Name, out name, out postfix, out monitorGroupNo, out fileIndex);

                            string name0, postfix0;
                            int monitorGroupNo0, fileIndex0;
                            ParseFileName(selectedFile.Name, out name0, out postfix0, out monitorGroupNo0, out fileIndex0);
                            match = (name == name0 && postfix == postfix0 && fileIndex == fileIndex0);
                        }

                        return match;
                    }
                );

                for (int i = 0; i < files.Count; i++)
                {
                    Guid compareId;
                    DataFileAccess.ReadDataFileInfo(files[i], out tags, out originNo, out originTime, out interval, out scanInterval, out setting, out compareId, out appProperty);

                    if (compareId == id)
                    {
                        ret.Add(files[i]);
                    }
                }
            }

            // Distinct removes the chosen file's second entry, which the folder scan adds again.
            ret = ret.Distinct().ToList();
            if (ret.Count > 1)
            {
                // OrderBy is stable, so files with the same group number keep their order. A name
                // without a parsed group number sorts with -1, or 0 when the number text is not
                // numeric.
                ret = ret.OrderBy(
                    (string str) =>
                    {
                        string name, postfix;
                        int monitorGroupNo, fileIndex;
                        FileInfo curFileInfo = new FileInfo(str);
                        ParseFileName(curFileInfo.Name, out name, out postfix, out monitorGroupNo, out fileIndex);
                        return monitorGroupNo;
                    }).ToList();
            }
            return ret;
        }

        /// <summary>
        /// The threshold applies to the sum of DataNum over all groups. Above 10000 points,
        /// LoadAlarms loads on a background worker.
        /// </summary>
        private bool NeedLoadAlarmsExplicitly()
        {
            return GetTotalDataNum() > 10000;
        }

        /// <summary>
        /// Groups or providers that are null are skipped, and the result is 0 before any file is
        /// opened.
        /// </summary>
        private long GetTotalDataNum()
        {
            long totalNum = 0;

            if (this.monitorGroups != null)
            {
                foreach (SMonitorGroupInfo g in this.monitorGroups)
                {
                    if (g != null && g.DataProvider != null)
                    {
                        totalNum += g.DataProvider.DataNum;
                    }
                }
            }

            return totalNum;
        }

        /// <summary>
        /// Reads saved alarms from the .paf file when it exists and the model is not in active
        /// mode. Otherwise it scans every provider from OriginNo up to NextNo with
        /// AlarmHelper.AddAlarms into a new time-sorted set. totalProcess and totalNum let the
        /// helper report progress over all groups together.
        /// </summary>
        private void LoadAlarmsSync(Action<int> reportProgressFunc = null)
        {
            string filePath = GetAlarmFileFullPath();
            if (File.Exists(filePath) && !ActiveMode)
            {
                LoadAlarmsFromFile(filePath, reportProgressFunc);
            }
            else
            {
                alarms = new SortedSet<AlarmInfo>(new ByAlarmTime());
                List<AlarmInfo> changedAlarms = new List<AlarmInfo>();

                if (monitorGroups != null)
                {
                    long totalNum = GetTotalDataNum();
                    long totalProcess = 0;

                    for (int i = 0; i < monitorGroups.Count; i++)
                    {
                        if (monitorGroups[i] != null && monitorGroups[i].DataProvider != null)
                        {
                            AlarmHelper.AddAlarms(
                                ref alarms, ref changedAlarms,
                                monitorGroups[i].DataProvider, monitorGroups[i].DataProvider.OriginNo, monitorGroups[i].DataProvider.NextNo,
                                totalProcess, totalNum, reportProgressFunc);
                        }

                        totalProcess += monitorGroups[i].DataProvider.DataNum;
                    }
                }
            }
        }

        /// <summary>
        /// alarms becomes a new empty set before parsing, so an empty file, a file without the
        /// alarms property, or a parse error leaves an empty list rather than the previous one.
        /// Exceptions are logged, not rethrown.
        /// </summary>
        private void LoadAlarmsFromFile(string filePath, Action<int> reportProgressFunc = null)
        {
            try
            {
                if (filePath != string.Empty)
                {
                    alarms = new SortedSet<AlarmInfo>(new ByAlarmTime());
                    Newtonsoft.Json.Linq.JObject jRoot = new Newtonsoft.Json.Linq.JObject();

                    string jstring = string.Empty;
                    if (File.Exists(filePath))
                    {
                        jstring = File.ReadAllText(filePath);
                        if (!string.IsNullOrWhiteSpace(jstring))
                        {
                            jRoot = Newtonsoft.Json.Linq.JObject.Parse(jstring);

                            // A missing alarms property is added only to the parsed object and is
                            // never written back, so the result is simply no alarms.
                            if (jRoot[rootJsonKey] == null)
                            {
                                jRoot[rootJsonKey] = new Newtonsoft.Json.Linq.JArray();
                            }
                            else
                            {
                                Newtonsoft.Json.Linq.JToken jAlarms = jRoot[rootJsonKey];
                                int totalCount = jAlarms.ToList().Count;
                                int current = 0;

                                foreach (Newtonsoft.Json.Linq.JToken item in jAlarms.ToList())
                                {
                                    AlarmInfo alarm = new AlarmInfo();
                                    TagInfo tag = new TagInfo();

                                    tag.channelInfo.no = item.Value<int>("ChannelNo");
                                    tag.channelInfo.unit = item.Value<string>("Unit");
                                    tag.tagNo = item.Value<string>("TagNo");
                                    tag.tagComment = item.Value<string>("TagComment");

                                    alarm.TagInfo = tag;
                                    alarm.AlarmOnDataNo = item.Value<long>("AlarmOnDataNo");
                                    alarm.AlarmOffDataNo = item.Value<long>("AlarmOffDataNo");
                                    alarm.Interval = item.Value<double>("Interval");
                                    alarm.AlarmLevel = item.Value<int>("AlarmLevel");
                                    alarm.AlarmType = (AlarmType)item.Value<int>("AlarmType");
                                    alarm.AlarmOnTime = item.Value<DateTime>("AlarmOnTime");
                                    alarm.AlarmOffTime = item.Value<DateTime>("AlarmOffTime");

                                    alarms.Add(alarm);
                                    current++;

                                    if (reportProgressFunc != null)
                                    {
                                        // The percentage counts items read. For example, item 3 of
                                        // 12 reports 25. totalCount is at least 1 here, because
                                        // the loop runs only over existing items.
                                        reportProgressFunc(((current * 100) / totalCount));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
            }
        }

        /// <summary>
        /// Gives rec-1.paf for rec-1.ptf, or an empty path when no file is open. SaveAlarmToFile
        /// tests for the empty path, and File.Exists returns false for it, so LoadAlarmsSync
        /// computes the alarms instead.
        /// </summary>
        private string GetAlarmFileFullPath()
        {
            string path = "";
            if (dataFiles.Count > 0)
            {
                path = Path.ChangeExtension(dataFiles[0], ".paf");
            }
            return path;
        }
        #endregion

        #region 统计
        /// <summary>
        /// Shows progress only when the selection holds more than 50000 values (tags times points
        /// over all groups). Smaller runs have no indicator and no progress reports. The results
        /// reach postAction from the completed handler.
        /// </summary>
        private void GenerateStatisticAsync(int groupNo, DateTime cursorA, DateTime cursorB,
            Action<List<StatisticResult>> postAction)
        {
            string tip = Resource.IDS_GeneratingStatistics;
            BackgroundWorker worker = new BackgroundWorker();
            IBusyIndicator busyIndicator = null;

            if (this.CalcSelectedDataNum(cursorA, cursorB) > 50000)
            {
                busyIndicator = Application.Current.MainWindow as IBusyIndicator;
                worker.WorkerReportsProgress = true;
            }
            else
            {
                worker.WorkerReportsProgress = false;
            }

            worker.DoWork +=
                delegate (object s, DoWorkEventArgs args)
                {
                    List<StatisticResult> results = new List<StatisticResult>();
                    if (busyIndicator != null)
                    {
                        GenerateStatisticSync(groupNo, cursorA, cursorB, out results, worker.ReportProgress);
                    }
                    else
                    {
                        GenerateStatisticSync(groupNo, cursorA, cursorB, out results, null);
                    }
                    args.Result = results;
                };

            worker.ProgressChanged += (object sender, ProgressChangedEventArgs args) =>
            {
                if (busyIndicator != null)
                {
                    busyIndicator.UpdateProgressIndicator(args.ProgressPercentage);
                }
            };

            worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) =>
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
                busyIndicator.ShowProgressIndicator(tip);
            }

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Swaps the cursors into order, then clamps them to each provider's time span and converts
        /// them to data numbers. The clamped values carry on to later groups, because the same
        /// variables are changed. totalDoneDataNum is passed by ref, so progress adds up across
        /// groups. Groups that return no result are left out.
        /// </summary>
        private void GenerateStatisticSync(int groupNo, DateTime cursorA, DateTime cursorB, out List<StatisticResult> statisticResults,
            Action<int> reportProgress)
        {
            statisticResults = new List<StatisticResult>();

            if (monitorGroups != null)
            {
                if (cursorA > cursorB)
                {
                    DateTime time = cursorA;
                    cursorA = cursorB;
                    cursorB = time;
                }

                long totalDoneDataNum = 0;
                long totalDataNum = CalcSelectedDataNum(cursorA, cursorB);

                for (int i = 0; i < monitorGroups.Count; i++)
                {
                    IDataProvider provider = monitorGroups[i].DataProvider;
                    // The last time is the origin plus (DataNum - 1) intervals in seconds. For
                    // example, 600 points at 0.1 s starting at 10:00:00 end at 10:00:59.9.
                    DateTime endTime = provider.OriginTime + TimeSpan.FromSeconds((provider.DataNum - 1) * provider.Interval);

                    if (provider != null)
                    {
                        if (cursorA < provider.OriginTime) { cursorA = provider.OriginTime; }
                        if (cursorB > endTime) { cursorB = endTime; }

                        long startNo = monitorGroups[i].DataProvider.GetDataNo(cursorA);
                        long endNo = monitorGroups[i].DataProvider.GetDataNo(cursorB);

                        DataStatistics dataStatistics = new DataStatistics();
                        dataStatistics.Setup(monitorGroups[i].MonitorGroupNo, monitorGroups[i].DataProvider, groupNo, monitorGroups[i].DisplaySetting);
                        //同步调用GenerateStatisticResult.
                        StatisticResult result = dataStatistics.GenerateStatisticResult(startNo, endNo, ref totalDoneDataNum, totalDataNum, reportProgress);

                        if (result != null)
                        {
                            statisticResults.Add(result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds TagNum × (|endNo - startNo| + 1) for each group. The absolute value accepts the
        /// cursors in either order. For example, 8 tags between data numbers 100 and 199 count 800.
        /// </summary>
        private long CalcSelectedDataNum(DateTime cursorA, DateTime cursorB)
        {
            long totalDataNum = 0;

            for (int i = 0; i < monitorGroups.Count; i++)
            {
                if (monitorGroups[i].DataProvider != null)
                {
                    long startNo = monitorGroups[i].DataProvider.GetDataNo(cursorA);
                    long endNo = monitorGroups[i].DataProvider.GetDataNo(cursorB);

                    totalDataNum += monitorGroups[i].DataProvider.TagNum * (System.Math.Abs(endNo - startNo) + 1);
                }
            }

            return totalDataNum;
        }

        /// <summary>
        /// Drops the last four characters (a dot and a three-letter extension) and splits the rest
        /// on hyphens. Three parts give name and group, four parts give name, postfix and group.
        /// Separately, the text after the first underscore gives the file index. For example,
        /// rec-2-001_3.ptf gives name rec, group 2 and index 3. Non-numeric parts become 0, through
        /// TryParse.
        /// </summary>
        private void ParseFileName(string fileName, out string name, out string postfix, out int monitorGroupNo, out int fileIndex)
        {
            name = "";
            postfix = "";
            monitorGroupNo = -1;
            fileIndex = -1;

            fileName = fileName.Substring(0, fileName.Length - 4);
            string[] ss = fileName.Split('-');
            if (ss.Length == 3)
            {
                name = ss[0];
                int.TryParse(ss[1], out monitorGroupNo);
            }
            else if (ss.Length == 4)
            {
                name = ss[0];
                postfix = ss[1];
                int.TryParse(ss[2], out monitorGroupNo);
            }

            ss = fileName.Split('_');
            if (ss.Length > 1)
            {
                int.TryParse(ss[1], out fileIndex);
            }
        }

        /// <summary>
        /// A number that is missing or not positive becomes 1, the same default
        /// ConstructHistoryDataProvider uses, so restored settings find their group.
        /// </summary>
        private int GetMonitorGroupNoFromFileName(string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            string name, postfix;
            int monitorGroupNo, fileIndex;
            ParseFileName(fileInfo.Name, out name, out postfix, out monitorGroupNo, out fileIndex);
            monitorGroupNo = monitorGroupNo > 0 ? monitorGroupNo : 1;
            return monitorGroupNo;
        }
        #endregion

        #region その他
        /// <summary>
        /// Maps the two report file errors to dialog codes, and every other code to
        /// OtherExceptionError.
        /// </summary>
        private ErrorCode ConvertReportErrorCode(ReportErrorCode errorCode)
        {
            ErrorCode ec = ErrorCode.OtherExceptionError;
            switch (errorCode)
            {
                case ReportErrorCode.FailedToOpenOrgFile:
                    ec = ErrorCode.FailedToOpenReportOriginalFile;
                    break;
                case ReportErrorCode.FailedToCreateNewFile:
                    ec = ErrorCode.FailedToCreateReportFile;
                    break;
            }
            return ec;
        }

        /// <summary>
        /// Chooses a reader from the lower-cased extension: .ptf gets a trend reader and .wvf a
        /// wave reader. For .wdf, IsVRT and a content check through BlockFileTool decide. Other
        /// extensions, and a .wdf that fails the non-VRT check, get null, which
        /// ConstructHistoryDataProvider reports as ProviderReadFileFailed.
        /// </summary>
        private IDataFileReader MakeFileReader(string filePath)
        {
            string ext = Path.GetExtension(filePath).ToLower();
            IDataFileReader reader = null;

            switch (ext)
            {
                case ".ptf":
                    reader = new TrendDataFileReader();
                    break;

                case ".wvf":
                    reader = new MelviRix.Data.DataFileAccess.WaveDataFileReader();
                    break;

                case ".wdf":
                    {
                        if (this.IsVRT)
                        {
                            if (BlockFileTool.IsXVWDFFile(filePath))
                            {
                                reader = new MelviRix.Data.DataFileAccess.WaveDataFileReader();
                            }
                            else
                            {
                                reader = new WDFDataFileReader();
                            }
                        }
                        else
                        {
                            if (BlockFileTool.IsiPQWDFFile(filePath))
                            {
                                reader = new MelviRix.Data.DataFileAccess.WaveDataFileReader();
                            }
                        }
                    }
                    break;
            }

            return reader;
        }

        /// <summary>
        /// True when any open reader is a trend reader. CSV export and statistics then wait for
        /// every data block to load first.
        /// </summary>
        private bool IsTrendReaderExist()
        {
            if (fileReaders != null && fileReaders.Count > 0)
            {
                int count = fileReaders.Where(
                (IDataFileReader r) =>
                {
                    return r is TrendDataFileReader;
                }
                ).Count();

                return count > 0;
            }
            return false;
        }

        /// <summary>
        /// Serializes the engine cache into memory first and writes the bytes to the cache path of
        /// the first file only when that succeeds.
        /// </summary>
        private bool SaveMathCacheFile()
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            bool ret = mathEngine.SaveCacheFile(ms);

            if (ret)
            {
                byte[] data = ms.ToArray();
                BlockFileTool.WriteFile(HistoryMathEngine.MakeCacheFilePath(dataFiles[0]), data);
            }

            return ret;
        }

        /// <summary>
        /// ret is assigned inside the condition. It is true only when the cache entry was read, and
        /// is then replaced by the engine's load result.
        /// </summary>
        private bool LoadMathCacheFile()
        {
            bool ret = false;
            string cacheFilePath = HistoryMathEngine.MakeCacheFilePath(dataFiles[0]);
            byte[] data = null;
            if (ret = BlockFileTool.ReadDataByExtName(cacheFilePath, out data))
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream(data);
                ret = mathEngine.LoadCacheFile(cacheFilePath, ms);
            }
            else
            {
                mathEngine.ClearCacheFile();
            }
            return ret;
        }

        /// <summary>
        /// Each data file has its own .pts entry, so rec-2.ptf stores its view in rec-2.pts.
        /// </summary>
        private void SaveDisplaySetting(DisplaySetting setting, string dataFilePath)
        {
            string path = Path.ChangeExtension(dataFilePath, ".pts");
            byte[] data = setting.GetBytes();
            BlockFileTool.WriteFile(path, data);
        }

        private bool LoadDisplaySetting(DisplaySetting setting, string dataFilePath)
        {
            bool ret = false;
            string path = Path.ChangeExtension(dataFilePath, ".pts");
            byte[] data = null;
            if (BlockFileTool.ReadDataByExtName(path, out data) && data != null)
            {
                ret = setting.Parse(data);
            }
            return ret;
        }

        private bool LoadISPSetting(string dataFilePath)
        {
            bool ret = false;
            string path = Path.ChangeExtension(dataFilePath, ".isp");
            byte[] data = null;
            // ISPSetting is reset before reading, so a value from an earlier recording never
            // survives a file without an .isp entry.
            this.ISPSetting = "";
            if (BlockFileTool.ReadDataByExtName(path, out data) && data != null)
            {
                // The ISP text is decoded as UTF-8. ISPSetting is empty when there is no .isp
                // entry.
                this.ISPSetting = System.Text.Encoding.UTF8.GetString(data);
            }
            return ret;
        }

        private bool SaveLVRTSetting(string dataFilePath)
        {
            return BlockFileTool.WriteFile<LvrtSettingDataModel>(Path.ChangeExtension(dataFilePath, ".lvrt"), LvrtSetting);
        }

        private bool LoadLVRTSetting(string dataFilePath)
        {
            string path = Path.ChangeExtension(dataFilePath, ".lvrt");

            LvrtSettingDataModel data = null;
            // A missing entry or a null result counts as not loaded, and LvrtSetting starts from
            // the defaults.
            bool ret = BlockFileTool.ReadFileByExtName<LvrtSettingDataModel>(path, out data) && data != null;
            this.LvrtSetting = ret ? data : new LvrtSettingDataModel();
            return ret;
        }
        #endregion

        #region 安敬标志
        /// <summary>
        /// Forwards to the mark manager, which recomputes the reference channel numbers that
        /// ConstructStatisticMark uses to pick active settings.
        /// </summary>
        public void UpdateStatisticMarkRefChNo()
        {
            smarkMgr.UpdateRefChNo();
        }
        #endregion

        #region INotifyPropertyChanged成员
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
