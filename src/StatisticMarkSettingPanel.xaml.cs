/*
 * Edits the StatisticMarkSetting rows of a StatisticMarkManager in the dgMark grid. It loads and
 * saves .mark files through WinForms dialogs and lets a row's color be picked with a ColorDialog
 * whose custom colors are kept in a static field. Its toolbar actions reset colors, copy one
 * column from the first selected row to the others, number names in sequence, or toggle selecting
 * every row. Each toolbar handler first commits the pending row edit and branches on the button's
 * CommandParameter string. It then writes the rows directly and raises PropertyChanged by hand.
 */
using MelviRix.Data.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using MelviRix.Monitor;
using MelviRix;

namespace MelviRix.Monitor
{
    /// <summary>
    /// StatisticMarkSettingPanel.xaml 的交互逻辑
    /// </summary>
    public partial class StatisticMarkSettingPanel : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Target of the file operations and also the DataContext, so the XAML bindings resolve
        /// against this manager.
        /// </summary>
        private StatisticMarkManager dataModel;
        /// <summary>
        /// Static, so custom colors chosen in one ColorDialog carry over to later dialogs in any
        /// panel; null until a dialog is first closed with OK.
        /// </summary>
        private static int[] customColors = null;

        public StatisticMarkSettingPanel(StatisticMarkManager mgr)
        {
            InitializeComponent();
            dataModel = mgr;
            this.DataContext = dataModel;
        }

        /// <summary>
        /// Load is followed by UpdateRefChNo and only then by the SettingItemList notification, so
        /// the grid refreshes after both have run; a cancelled dialog changes nothing.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            dgMark.CommitEdit();
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = "标注配置文件 (*.mark)|*.mark";
            if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                dataModel.Load(op.FileName);
                dataModel.UpdateRefChNo();
                dataModel.OnPropertyChanged("SettingItemList");
            }
        }

        private void btnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // Without this commit, a value still being typed in a cell would be missing from the
            // saved file.
            dgMark.CommitEdit();
            SaveFileDialog op = new SaveFileDialog();
            op.Filter = "标注配置文件 (*.mark)|*.mark";
            if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                dataModel.Save(op.FileName);
            }
        }

        /// <summary>
        /// The sender must be a Rectangle whose DataContext is the row's StatisticMarkSetting, and
        /// the dialog starts on that row's current color. Only OK stores the dialog's custom colors
        /// and assigns the new brush, whose setter raises the MarkColor notification; Cancel leaves
        /// both untouched.
        /// </summary>
        private void markColorChanged(object sender, MouseButtonEventArgs e)
        {
            StatisticMarkSetting item = (sender as Rectangle).DataContext as StatisticMarkSetting;
            ColorDialog cDlg = new ColorDialog();
            RestoreCustomColors(cDlg);
            cDlg.Color = ConvertColor(item.MarkColor);
            if (cDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                StoreCustomColors(cDlg);
                item.MarkColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(cDlg.Color.A,
                    cDlg.Color.R, cDlg.Color.G, cDlg.Color.B));
            }
        }

        /// <summary>
        /// Only the "MarkColor" parameter does anything: each selected row gets
        /// GroupSetting.GetColor at index No - 1, so row No 1 takes index 0. Writing the lower-case
        /// markColor raises nothing, hence the explicit MarkColor notification.
        /// </summary>
        private void toolResetClicked(object sender, RoutedEventArgs e)
        {
            // Commits the whole current row and ends edit mode, so the values read and written
            // below include any edit still in progress.
            dgMark.CommitEdit(DataGridEditingUnit.Row, true);
            if (((System.Windows.Controls.Button)sender).CommandParameter.ToString() == "MarkColor")
            {
                for (int i = 0; i < dgMark.SelectedItems.Count; ++i)
                {
                    ((StatisticMarkSetting)dgMark.SelectedItems[i]).markColor =
                        MelviRix.Data.Core.GroupSetting.GetColor(((StatisticMarkSetting)dgMark.SelectedItems[i]).No - 1);
                    ((StatisticMarkSetting)dgMark.SelectedItems[i]).OnPropertyChanged("MarkColor");
                }
            }
        }

        /// <summary>
        /// Copies the property named by CommandParameter from SelectedItems[0] to every other
        /// selected row: with three rows whose BaseTime is 5, 0 and 2, the "BaseTime" button leaves
        /// all three at 5. Fewer than two selected rows, or an unknown parameter, change nothing.
        /// </summary>
        private void toolCopyClicked(object sender, RoutedEventArgs e)
        {
            dgMark.CommitEdit(DataGridEditingUnit.Row, true);
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            if (dgMark.SelectedItems.Count > 0)
            {
                StatisticMarkSetting selectedItem = dgMark.SelectedItems[0] as StatisticMarkSetting;
                if (btn.CommandParameter.ToString() == "RefChNo")
                {
                    for (int i = 1; i < dgMark.SelectedItems.Count; ++i)
                    {
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).RefChNo = selectedItem.RefChNo;
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).OnPropertyChanged("RefChNo");
                    }
                }
                else if (btn.CommandParameter.ToString() == "BaseTime")
                {
                    for (int i = 1; i < dgMark.SelectedItems.Count; ++i)
                    {
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).BaseTime = selectedItem.BaseTime;
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).OnPropertyChanged("BaseTime");
                    }
                }
                else if (btn.CommandParameter.ToString() == "MarkType")
                {
                    for (int i = 1; i < dgMark.SelectedItems.Count; ++i)
                    {
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).MarkType = selectedItem.MarkType;
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).OnPropertyChanged("MarkType");
                    }
                }
                else if (btn.CommandParameter.ToString() == "T")
                {
                    for (int i = 1; i < dgMark.SelectedItems.Count; ++i)
                    {
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).T = selectedItem.T;
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).OnPropertyChanged("T");
                    }
                }
                else if (btn.CommandParameter.ToString() == "DeltaT1")
                {
                    // The copy goes through the validating setter: copying DeltaT1 = 0 onto a row
                    // whose DeltaT2 is also 0 stores 0.1.
                    for (int i = 1; i < dgMark.SelectedItems.Count; ++i)
                    {
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).DeltaT1 = selectedItem.DeltaT1;
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).OnPropertyChanged("DeltaT1");
                    }
                }
                else if (btn.CommandParameter.ToString() == "DeltaT2")
                {
                    for (int i = 1; i < dgMark.SelectedItems.Count; ++i)
                    {
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).DeltaT2 = selectedItem.DeltaT2;
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).OnPropertyChanged("DeltaT2");
                    }
                }
                else if (btn.CommandParameter.ToString() == "ScaleMin")
                {
                    for (int i = 1; i < dgMark.SelectedItems.Count; ++i)
                    {
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).ScaleMin = selectedItem.ScaleMin;
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).OnPropertyChanged("ScaleMin");
                    }
                }
                else if (btn.CommandParameter.ToString() == "ScaleMax")
                {
                    for (int i = 1; i < dgMark.SelectedItems.Count; ++i)
                    {
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).ScaleMax = selectedItem.ScaleMax;
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).OnPropertyChanged("ScaleMax");
                    }
                }
            }
        }

        /// <summary>
        /// Numbers names upward from the first selected row, which stays as is: "Ch09" followed by
        /// two more selected rows yields "Ch10" and "Ch11". A name with no digit suffix has width 0
        /// and value 0, so "Mark" yields "Mark1", "Mark2".
        /// </summary>
        private void toolIncreaseClicked(object sender, RoutedEventArgs e)
        {
            dgMark.CommitEdit(DataGridEditingUnit.Row, true);
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            if (dgMark.SelectedItems.Count > 0)
            {
                StatisticMarkSetting selectedItem = dgMark.SelectedItems[0] as StatisticMarkSetting;
                string baseName;
                int digitNum;
                int value;
                if (btn.CommandParameter.ToString() == "Name")
                {
                    ParseStringEndDigit(selectedItem.Name, out baseName, out digitNum, out value);
                    int increment = 1;
                    // increment moves in step with i, so the k-th extra row gets value + k.
                    for (int i = 1; i < dgMark.SelectedItems.Count; ++i, ++increment)
                    {
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).Name = MakeNameByPattern(baseName, digitNum, value + increment, StatisticMarkSetting.NameMaxLen);
                        ((StatisticMarkSetting)dgMark.SelectedItems[i]).OnPropertyChanged("Name");
                    }
                }
            }
        }

        /// <summary>
        /// For "No": selects all rows unless every row is already selected, in which case it clears
        /// the selection; the test compares counts with SettingItemList.
        /// </summary>
        private void toolReverseClicked(object sender, RoutedEventArgs e)
        {
            dgMark.CommitEdit(DataGridEditingUnit.Row, true);
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            if (btn.CommandParameter.ToString() == "No")
            {
                if (dgMark.SelectedItems.Count < dataModel.SettingItemList.Count)
                {
                    dgMark.SelectAll();
                }
                else
                {
                    dgMark.UnselectAll();
                }
            }
        }

        /// <summary>
        /// Same string round trip as StatisticMarkSetting.ConvertColor, producing a System.Drawing
        /// color for the WinForms dialog from a SolidColorBrush's color text.
        /// </summary>
        private static System.Drawing.Color ConvertColor(System.Windows.Media.Brush brush)
        {
            System.Windows.Media.Color c = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(brush.ToString());
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        private void StoreCustomColors(ColorDialog dlg)
        {
            customColors = dlg.CustomColors;
        }

        private void RestoreCustomColors(ColorDialog dlg)
        {
            if (customColors != null)
            {
                dlg.CustomColors = customColors;
            }
        }

        /// <summary>
        /// Splits off the longest all-digit suffix that int.TryParse accepts, with no space or
        /// sign. Example: "Ch012" gives base "Ch", width 3, value 12.
        /// </summary>
        private static void ParseStringEndDigit(string str, out string baseStr, out int digitNum, out int value)
        {
            baseStr = str;
            digitNum = 0;
            value = 0;
            // Each pass tries a suffix one character longer and stops at the first that fails, so
            // digits beyond int range end the scan: "x" followed by eleven 9s gives width 9 and
            // base "x99". A name ending in a non-digit keeps base = str, width 0 and value 0.
            for (int i = 0; i < str.Length; ++i)
            {
                string tempStr = str.Substring(str.Length - i - 1);
                int tempValue;
                bool isSuccess = int.TryParse(tempStr, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out tempValue);
                if (!isSuccess) break;
                digitNum = tempStr.Length;
                baseStr = str.Substring(0, str.Length - digitNum);
                value = tempValue;
            }
        }

        private string MakeNameByPattern(string baseName, int digitNum, int no, int length)
        {
            // The D format pads with zeros to at least digitNum digits and never drops digits:
            // width 3 with no 7 gives "007", width 2 with no 100 gives "100".
            string pattern = string.Format("D{0}", digitNum);
            string str = no.ToString(pattern);
            // Truncation keeps the start, so a 30-character base plus "100" is cut to 32
            // characters ending in "10".
            return CutString(baseName + str, length);
        }

        private static string CutString(string str, int length)
        {
            string ret;
            if (str.Length > length)
            {
                ret = str.Substring(0, length);
            }
            else
            {
                ret = str;
            }
            return ret;
        }
    }
}
