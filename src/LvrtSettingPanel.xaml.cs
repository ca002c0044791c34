/*
 * Hosts a user control whose XAML bindings read from the LvrtSettingDataModel handed to Setup,
 * which keeps it in a field and makes it the DataContext.
 */
using MelviRix.Data.Core;
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.Monitor
{
    /// <summary>
    /// LvrtSettingPanel.xaml 的交互逻辑
    /// </summary>
    public partial class LvrtSettingPanel : UserControl
    {
        private LvrtSettingDataModel dataModel;
        public LvrtSettingPanel()
        {
            InitializeComponent();
        }

        public void Setup(LvrtSettingDataModel setting)
        {
            dataModel = setting;
            this.DataContext = dataModel;
        }
    }
}
