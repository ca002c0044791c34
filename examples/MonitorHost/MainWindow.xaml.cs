using System;
using System.Windows;
using MelviRix.Monitor;

namespace MonitorHost
{
    /// <summary>
    /// Opens the data file named on the command line in a WMultiFileViewPanel and shows the
    /// panel's busy state and progress. The library calls the indicator from worker threads, so
    /// every change goes through the dispatcher.
    /// </summary>
    public partial class MainWindow : Window, IBusyIndicator
    {
        public MainWindow()
        {
            InitializeComponent();

            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                Loaded += (sender, e) => Title = args[1] + ": " + filePanel.OpenDataFile(System.IO.Path.GetFullPath(args[1]), false, true);
            }
            Closed += (sender, e) => filePanel.CloseDataFile();
        }

        public void ShowBusyIndicator()
        {
            Dispatcher.BeginInvoke(new Action(() => tipText.Text = "Busy..."));
        }

        public void HideBusyIndicator()
        {
            Dispatcher.BeginInvoke(new Action(() => tipText.Text = ""));
        }

        public void ShowProgressIndicator(string tip)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                tipText.Text = tip;
                progressBar.Value = 0;
                progressBar.Visibility = Visibility.Visible;
            }));
        }

        public void HideProgressIndicator()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                tipText.Text = "";
                progressBar.Visibility = Visibility.Collapsed;
            }));
        }

        public void UpdateProgressIndicator(int progress, string tip = "")
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                progressBar.Value = progress;
                if (tip.Length > 0)
                {
                    tipText.Text = tip;
                }
            }));
        }
    }
}
