/*
 * Shows one opened data file in a WPF panel made of a multi-group trend monitor, a status panel
 * with cursor readouts and an optional data block view. A FileViewDataModel loads the file, and
 * when its OnDataProviderReady fires, the monitor and block view are bound to provider and display
 * setting index 0, the only index this panel reads. The constructor links monitor and status panel
 * events in both directions, so cursor moves, focus changes and setting edits in either one are
 * mirrored in the other. CloseDataFile saves the current display setting under the opened file's
 * path, and ExportBmp combines a screenshot with the monitor's own trend image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MelviRix.Data.Core;
using MelviRix.Log;
using MelviRix.Message;
using MelviRix.WPF.Controls.Monitor;

namespace MelviRix.Monitor
{
    public partial class WFileViewPanel : UserControl
    {
        /// <summary>
        /// Owns the loaded file; every query in this panel reads its provider and display setting
        /// at index 0.
        /// </summary>
        private FileViewDataModel dataModel;

        /// <summary>
        /// Width in pixels the status column gets back when the monitor leaves full-screen mode.
        /// </summary>
        private int statusPanelWidth = 432;

        /// <summary>
        /// Starts at -1, which makes the ready handler skip SetActiveGroupNo and keep the monitor's
        /// own active group.
        /// </summary>
        private int activeGroupNo = -1;

        /// <summary>
        /// 自定义设置属性
        /// </summary>
        public EventHandler DetailSettingEvent = null;

        /// <summary>
        /// Besides hiding the block view, a false value makes the ready handler skip binding it to
        /// a newly loaded provider.
        /// </summary>
        public bool ShowDataBlockView
        {
            get { return blockView.Visibility == Visibility.Visible; }
            set { blockView.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string SoftwareName { get; set; }

        public string SoftwareVersionNo { get; set; }

        public string CurrentFilePath { get; private set; }

        public WFileViewPanel()
        {
            InitializeComponent();

            SoftwareName = "Software";
            SoftwareVersionNo = "R1.01.01";
            CurrentFilePath = "";

            // The ready handler below runs once the model's data is loaded and rebuilds the
            // monitor from the model's index 0 provider and setting.
            dataModel = new FileViewDataModel();
            dataModel.OnDataProviderReady += (sender, args) =>
            {
                groupMonitor.Setup(dataModel.GetDataProvider(0), dataModel.GetDisplaySetting(0), 1);
                // Only a visible block view is bound, so making it visible later leaves it on the
                // previous provider until the next ready event.
                if (ShowDataBlockView)
                {
                    blockView.Setup(dataModel.GetDataProvider(0));
                }
                groupMonitor.UpdateData();
                if (activeGroupNo >= 0) groupMonitor.SetActiveGroupNo(activeGroupNo);
            };

            // 设置趋势界面全屏
            groupMonitor.MaximizePanelEvent += (sender, args) =>
            {
                statusPanel.Visibility = System.Windows.Visibility.Collapsed;            // 不可见
                // Zeroing the grid column width gives its space to the monitor instead of leaving
                // an empty column.
                cdStatusPanel.Width = new System.Windows.GridLength(0);             // 占位
            };

            // 设置趋势界面部分屏显示
            groupMonitor.MinimizePanelEvent += (sender, args) =>
            {
                statusPanel.Visibility = System.Windows.Visibility.Visible;         // 可见
                cdStatusPanel.Width = new System.Windows.GridLength(statusPanelWidth);            // 占位
            };

            // 设置游标
            groupMonitor.CursorChangedEvent += (sender, cursorA, cursorB) =>
            {
                // When the sender is a single-group panel, the status panel is first rebound to
                // that group; otherwise only the cursor values change on the group already bound.
                WSingleGroupMonitorPanel focusGroup = sender as WSingleGroupMonitorPanel;
                if (focusGroup != null)
                {
                    statusPanel.SetupCursor(dataModel.GetDataProvider(0),
                    dataModel.GetDisplaySetting(0), focusGroup.GroupNo);
                }
                statusPanel.UpdateCursor(cursorA, cursorB);
            };

            // 焦点面板游标修改
            groupMonitor.TrendFocusChanged += (sender, args) =>
            {
                WMultiGroupMonitorPanel multiGroupPanel = sender as WMultiGroupMonitorPanel;
                WSingleGroupMonitorPanel newFocusPanel = multiGroupPanel.GetFocusMonitor();
                if (newFocusPanel != null)
                {
                    // Focus moved to another group, so that group's own cursors are read and
                    // shown, keeping the readout in step with the focused trend.
                    long cursorA, cursorB;
                    newFocusPanel.GetCursor(out cursorA, out cursorB);
                    statusPanel.SetupCursor(dataModel.GetDataProvider(0),
                        dataModel.GetDisplaySetting(0), newFocusPanel.GroupNo);
                    statusPanel.UpdateCursor(cursorA, cursorB);
                }
            };

            // 是否设置detail
            groupMonitor.DetailSettingEvent += (sender, args) =>
            {
                if (DetailSettingEvent != null)
                {
                    // Re-raised with this panel as sender and null arguments, so the host sees
                    // this panel rather than the inner monitor.
                    DetailSettingEvent(this, null);
                }
            };

            // The monitor re-reads the model's index 0 setting rather than anything carried in the
            // event arguments.
            statusPanel.DisplaySettingChanged += (sender, args) =>
            {
                // 配置文件改变
                groupMonitor.UpdateSetting(dataModel.GetDisplaySetting(0));
            };

            // 设置游标
            statusPanel.CursorChanged += (sender, cursorA, cursorB) =>
            {
                // Cursor moves made in the status panel go back to the monitor, the reverse
                // direction of CursorChangedEvent.
                groupMonitor.UpdateCursor(cursorA, cursorB);
            };

            statusPanel.SelectChannelChanged += (sender, groupNo, waveNo) =>
            {
                // Picking a channel selects the matching Y axis on the focused trend; the group
                // number is not used.
                groupMonitor.SetFocusMonitorActiveYAxisNo(waveNo);
            };
        }

        /// <summary>
        /// Opens only this file; OnDataProviderReady shows it once its data is loaded.
        /// </summary>
        public ErrorCode OpenDataFile(string fullPath)
        {
            ErrorCode result = dataModel.OpenDataFile(fullPath, false, false);
            // The path is recorded only on success, so a failed open keeps the previous path,
            // which CloseDataFile then saves to.
            if (result == ErrorCode.Success)
            {
                CurrentFilePath = fullPath;
            }
            return result;
        }

        public void CloseDataFile()
        {
            // An empty path means no open has succeeded yet, so nothing is saved; the path is not
            // cleared after saving.
            if (CurrentFilePath.Length > 0)
            {
                DisplaySetting displaySetting = dataModel.GetDisplaySetting(0);
                if (displaySetting != null)
                {
                    DisplaySettingHelper.SaveDisplaySetting(displaySetting, CurrentFilePath);
                }
            }
        }

        public void SetDisplayParam(LabelMode labelMode, int timeMode)
        {
            dataModel.SetViewParam(labelMode, timeMode);
            // The model takes the new label and time modes first, so UpdateDisplaySetting pushes
            // the updated setting to the monitor and status panel.
            UpdateDisplaySetting();
        }

        /// <summary>
        /// 编辑displaysetting
        /// </summary>
        /// <param name="culture"></param>
        public void EditDisplaySetting(int culture)
        {
            List<IDataProvider> providers = dataModel.GetDataProviders();
            DisplaySetting displaySetting = dataModel.GetDisplaySetting(0);
            if (providers != null && displaySetting != null)
            {
                // This local shadows the field of the same name and carries the active group
                // through the dialog; the field is left unchanged.
                int activeGroupNo = groupMonitor.GetActiveGroupNo();
                // The dialog edits a clone, so cancelling leaves the model's setting untouched.
                DisplaySetting newDisplaySetting = DisplaySettingHelper.Clone(displaySetting);
                DisplaySettingPanel panel = new DisplaySettingPanel(20, 1000, culture);
                panel.Setup(providers, newDisplaySetting, displaySetting.labelMode, activeGroupNo, true);
                CustomWindow.CustomDialog dialog = new CustomWindow.CustomDialog(Application.Current.MainWindow, Resource.IDS_DisplaySetting, true,
                    panel, (obj) =>
                    {
                        // The check callback always accepts, so any confirm closes the dialog with
                        // a true result.
                        return true;
                    });
                dialog.Width = 1000;
                dialog.Height = 530;
                bool? res = dialog.ShowDialog();
                // ShowDialog gives null or false on cancel; only an explicit true applies the
                // edited clone.
                if (res.HasValue && res.Value)
                {
                    activeGroupNo = panel.ActiveGroupNo;
                    dataModel.SetDisplaySetting(0, newDisplaySetting);
                    // The monitor is rebuilt on the new setting before the group chosen in the
                    // dialog is reactivated, and the status panel is then bound to whichever group
                    // the monitor reports.
                    groupMonitor.Setup(dataModel.GetDataProvider(0), dataModel.GetDisplaySetting(0), 1);
                    groupMonitor.SetActiveGroupNo(activeGroupNo);
                    statusPanel.SetupCursor(dataModel.GetDataProvider(0), newDisplaySetting, groupMonitor.GetActiveGroupNo());
                }
            }
        }

        public void ExportCSV(string fullPath, bool exportAlarm = true)
        {
            // DateTime.MinValue and DateTime.MaxValue are passed as the widest possible time
            // bounds.
            dataModel.ExportCSV(fullPath, true, exportAlarm, SoftwareName, SoftwareVersionNo, -1, DateTime.MinValue, DateTime.MaxValue);
        }

        public bool ExportBmp(string fullPath)
        {
            bool result = false;
            try
            {
                // Rendered at 96 DPI, one pixel per device-independent unit, with sizes truncated;
                // an ActualWidth of 812.6 gives 812 pixels.
                RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)this.ActualWidth, (int)this.ActualHeight, 96d, 96d, PixelFormats.Pbgra32);
                renderBitmap.Render(this);
                PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));

                // 保存电子曲线
                using (Stream stm = new MemoryStream())
                {
                    pngEncoder.Save(stm);
                    // Rewinding is needed because Save leaves the position at the end, where
                    // Image.FromStream would find no data.
                    stm.Position = 0;
                    System.Drawing.Image img = groupMonitor.GetImage();
                    // The output file is written only inside this branch, when the monitor
                    // supplies an image.
                    if (img != null)
                    {
                        // The decoded image is drawn on and saved while its source stream is still
                        // open, as GDI+ needs for stream-loaded images.
                        using (System.Drawing.Image screen = System.Drawing.Image.FromStream(stm))
                        {
                            using (Graphics g = Graphics.FromImage(screen))
                            {
                                // The trend image is drawn from the left edge starting at row 45,
                                // so the top 45 rows keep the WPF render.
                                g.DrawImage(img, 0, 45);        // 跳过日期栏
                            }
                            screen.Save(fullPath);
                        }
                    }
                }
                result = true;
            }
            catch (Exception e)
            {
                // Any failure in rendering, encoding or saving is logged and reported as false.
                LogWriter.Instance.WriteToLog(e);
            }
            return result;
        }

        public IDataProvider GetDataProvider()
        {
            return dataModel.GetDataProvider(0);
        }

        public DisplaySetting GetDisplaySetting()
        {
            return dataModel.GetDisplaySetting(0);
        }

        private void groupMonitor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Block layout depends on the monitor's size, so it is recomputed on each resize.
            blockView.UpdateViewBlocks();
        }

        private void UpdateDisplaySetting()
        {
            // When the model returns no setting, neither panel is touched.
            DisplaySetting displaySetting = dataModel.GetDisplaySetting(0);
            if (displaySetting != null)
            {
                groupMonitor.UpdateSetting(displaySetting);
                statusPanel.SetupCursor(dataModel.GetDataProvider(0), displaySetting, groupMonitor.GetActiveGroupNo());
            }
        }
    }
}
