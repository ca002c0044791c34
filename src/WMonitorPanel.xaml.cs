/*
 * Drives a live multi-group trend monitor and status panel, keeping its own data provider and
 * display setting instead of a file model. The constructor creates a default setting flagged as
 * empty, links monitor and status panel events so cursors, focus and setting edits stay in step,
 * and starts the monitor maximized. The public Setup builds a fresh setting from the provider
 * while that flag is set, or checks the existing one against it; LoadDisplaySetting can fill the
 * setting from a file beforehand and clears the flag only when a group is in use. Every rebuild
 * goes through the private Setup, which clears all cursors before binding the monitor and status
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using MelviRix.Data.Core;
using MelviRix.Message;
using MelviRix.WPF.Controls.Monitor;
using System.IO;

namespace MelviRix.Monitor
{
    public partial class WMonitorPanel
    {
        /// <summary>
        /// Null until the public Setup is called; EditDisplaySetting and SetDisplayParam check it
        /// before rebuilding anything.
        /// </summary>
        private IDataProvider dataProvider = null;

        private DisplaySetting displaySetting = null;

        /// <summary>
        /// Defaults to 0; only the value 1 becomes the true flag passed to ConstructDisplaySetting.
        /// </summary>
        private int timeMode;

        // 是否加载过配置文件
        private bool isDisplaySettingEmpty = true;

        /// <summary>
        /// 小画面界面的宽度
        /// </summary>
        private int statusPanelWidth = 432;

        /// <summary>
        /// 查看报警状态回调函数
        /// </summary>
        public EventHandler AlarmAckEvent = null;

        /// <summary>
        /// 自定义设置回调函数
        /// </summary>
        public EventHandler DetailSettingEvent = null;

        /// <summary>
        /// 标记名参数
        /// </summary>
        private LabelMode labelMode = LabelMode.Tag;

        public WMonitorPanel()
        {
            InitializeComponent();

            // Placeholder until a provider arrives; the empty flag makes the first Setup replace
            // it rather than check it.
            displaySetting = new DisplaySetting(20, 50);
            displaySetting.Initialize(0);
            isDisplaySettingEmpty = true;

            // 设置趋势界面全屏
            groupMonitor.MaximizePanelEvent += (sender, args) =>
            {
                statusPanel.Visibility = System.Windows.Visibility.Collapsed;            // 不可见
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
                    statusPanel.SetupCursor(dataProvider, displaySetting, focusGroup.GroupNo);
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
                    long cursorA, cursorB;
                    // Focus moved to another group, so that group's own cursors are read and shown
                    // in the status panel.
                    newFocusPanel.GetCursor(out cursorA, out cursorB);
                    statusPanel.SetupCursor(dataProvider, displaySetting, newFocusPanel.GroupNo);
                    statusPanel.UpdateCursor(cursorA, cursorB);
                }
            };

            // 回调函数
            groupMonitor.AlarmAckEvent += (sender, args) =>
            {
                if (AlarmAckEvent != null)
                {
                    // Re-raised with this panel as sender and null arguments, so the host sees
                    // this panel rather than the inner monitor.
                    AlarmAckEvent(this, null);
                }
            };

            // 是否设置detail
            groupMonitor.DetailSettingEvent += (sender, args) =>
            {
                if (DetailSettingEvent != null)
                {
                    DetailSettingEvent(this, null);
                }
            };

            // The panel starts with the trends full-screen; the maximize and minimize handlers are
            // attached above this call.
            groupMonitor.MaximizePanel();

            statusPanel.DisplaySettingChanged += (sender, args) =>
            {
                // 配置文件改变
                groupMonitor.UpdateSetting(displaySetting);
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

        public void Setup(IDataProvider provider)
        {
            dataProvider = provider;
            // 设置默认值
            if (isDisplaySettingEmpty)
            {
                // Built with the label mode last given to SetDisplayParam and timeMode == 1 as a
                // flag; clearing the empty flag makes later calls keep this setting.
                displaySetting = DisplaySettingHelper.ConstructDisplaySetting(dataProvider, 1000, 50, labelMode, timeMode == 1, true);
                isDisplaySettingEmpty = false;
            }
            else
            {
                // A loaded or earlier setting is kept and checked against the new provider instead
                // of being replaced.
                DisplaySettingHelper.CheckDisplaySetting(provider, displaySetting);
            }
            Setup(dataProvider, displaySetting);
        }

        public void UpdateData()
        {
            groupMonitor.UpdateData();
        }

        public void SetSplitParam(double trendHeightRatio, double digitalHeightRatio)
        {
            // Either ratio being zero resets both to 1, an even split: (0, 2) gives 1 and 1, while
            // (3, 1) is stored as given. The ratios are static, so every single-group panel shares
            // them.
            if (trendHeightRatio == 0 || digitalHeightRatio == 0)
            {
                WSingleGroupMonitorPanel.TrendRatio = 1;
                WSingleGroupMonitorPanel.DigitalRatio = 1;
            }
            else
            {
                WSingleGroupMonitorPanel.TrendRatio = trendHeightRatio;
                WSingleGroupMonitorPanel.DigitalRatio = digitalHeightRatio;
            }
        }

        /// <summary>
        /// 获取趋势界面分屏比
        /// </summary>
        public void GetSplitParam(out double trendHeightRatio, out double digitalHeightRatio)
        {
            // Reads the shared static ratios, so the result reflects the last SetSplitParam from
            // any panel.
            trendHeightRatio = WSingleGroupMonitorPanel.TrendRatio;
            digitalHeightRatio = WSingleGroupMonitorPanel.DigitalRatio;
        }

        /// <summary>
        /// 设置显示参数
        /// </summary>
        /// <param name="labelMode">标记名显示模式</param>
        public void SetDisplayParam(LabelMode labelMode, int timeMode)
        {
            this.labelMode = labelMode;
            this.timeMode = timeMode;

            // The modes are always stored, in the setting too, so a later Setup uses them; the
            // display is rebuilt only once both a provider and a setting exist.
            if (displaySetting != null)
            {
                displaySetting.labelMode = labelMode;
                displaySetting.timeMode = timeMode;
            }

            if (dataProvider != null && displaySetting != null)
            {
                // Rebuilding this way also resets every cursor in the setting to -1.
                Setup(dataProvider, displaySetting);
            }
        }

        /// <summary>
        /// 编辑显示设置
        /// </summary>
        /// <param name="culture"></param>
        public void EditDisplaySetting(int culture)
        {
            if (dataProvider != null && displaySetting != null)
            {
                // 保存之前的group索引
                int activeGroupNo = groupMonitor.GetActiveGroupNo();

                // The dialog edits a clone, so cancelling leaves the current setting untouched.
                DisplaySetting newDisplaySetting = DisplaySettingHelper.Clone(displaySetting);

                DisplaySettingPanel panel = new DisplaySettingPanel(20, 1000, culture);

                // The dialog takes a list of providers, so the single provider is wrapped in one.
                List<IDataProvider> providers = new List<IDataProvider>() { dataProvider };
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
                    // The clone replaces the field, so a caller still holding the object from
                    // GetMonitorDisplaySetting keeps the pre-edit version.
                    displaySetting = newDisplaySetting;
                    Setup(dataProvider, displaySetting);
                    // After the rebuild, the group chosen in the dialog is made active, and the
                    // status panel is bound to whichever group the monitor then reports.
                    groupMonitor.SetActiveGroupNo(activeGroupNo);
                    statusPanel.SetupCursor(dataProvider, newDisplaySetting, groupMonitor.GetActiveGroupNo());
                }
            }
            else
            {
                // Without a provider or setting, the user gets a no-file message instead of the
                // dialog.
                MessageDialog.ShowMessage(Application.Current.MainWindow, MessageCode.Message_NoFileError);
            }
        }

        /// <summary>
        /// 获取Monitor设置参数
        /// </summary>
        /// <returns></returns>
        public DisplaySetting GetMonitorDisplaySetting()
        {
            // Returns the live object, not a copy, so changes made by the caller reach this panel.
            return this.displaySetting;
        }

        /// <summary>
        /// 加载显示配置参数
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool LoadDisplaySetting(string path)
        {
            bool result = false;
            // A missing file returns false without touching the setting or the empty flag.
            if (File.Exists(path))
            {
                // Loads into the existing setting object in place rather than creating a new one.
                result = displaySetting.Load(path);
            }

            if (result)
            {
                // A loaded file with no group in use leaves the flag true, so the next public
                // Setup replaces the setting with one built from the provider.
                isDisplaySettingEmpty = IsDisplaySettingEmpty(displaySetting);
            }
            return result;
        }

        /// <summary>
        /// 保存设置参数
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool SaveDisplaySetting(string path)
        {
            bool result = false;
            if (displaySetting != null)
            {
                // Returns false when there is no setting to save.
                result = displaySetting.Save(path);
            }
            return result;
        }

        /// <summary>
        /// Setup信号配置
        /// </summary>
        /// <param name="setting"></param>
        private void Setup(IDataProvider provider, DisplaySetting setting)
        {
            // Cursors are cleared before the monitor reads the setting, so positions from an
            // earlier binding are not carried into the rebuilt view.
            ClearCursor(setting);
            groupMonitor.Setup(provider, setting, 1);
            // The status panel is bound after the monitor, so it follows the active group the
            // rebuilt monitor reports.
            statusPanel.SetupCursor(provider, setting, groupMonitor.GetActiveGroupNo());
        }

        /// <summary>
        /// True when no group has use set, including a groups array with no entries; groups with
        /// use false then true give false, stopping at index 1.
        /// </summary>
        private static bool IsDisplaySettingEmpty(DisplaySetting setting)
        {
            GroupSetting useSetting = null;
            for (int i = 0; i < setting.groups.Length; i++)
            {
                if (setting.groups[i].use)
                {
                    useSetting = setting.groups[i];
                    break;
                }
            }
            return useSetting == null;
        }

        private static void ClearCursor(DisplaySetting setting)
        {
            // Every group is reset, whether or not it is in use.
            foreach (var groupSetting in setting.groups)
            {
                groupSetting.cursorA = -1;
                groupSetting.cursorB = -1;
            }
        }
    }
}
