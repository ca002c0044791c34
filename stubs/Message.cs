// Small working replacement for the maker's MelviRix.Message and MelviRix.Log assemblies: the
// message codes, a WPF message box that shows them, and a log file that lines are appended to.
using System;
using System.IO;
using System.Windows;

namespace MelviRix.Message
{
    /// <summary>
    /// Names that callers use for one situation share one value.
    /// </summary>
    public enum ErrorCode
    {
        Success,
        SUCCESS = Success,
        IDS_ERR_SUCCESS = Success,
        FailedToOpenFile,
        IDS_ERR_FILE_NOT_FOUND = FailedToOpenFile,
        ProviderReadFileFailed,
        OtherException,
        OtherExceptionError = OtherException,
        FailedToLoadData,
        FailedToSaveCsv,
        FailedToOpenReportOriginalFile,
        FailedToCreateReportFile
    }

    public enum MessageCode
    {
        Message_NoFileError,
        PleaseLoadTrendData
    }

    public enum WarningCode
    {
        RewriteFiles
    }

    /// <summary>
    /// Shows the code's name, and the parameter under it when there is one.
    /// </summary>
    public static class MessageDialog
    {
        public static void ShowMessage(Window owner, MessageCode code)
        {
            Show(owner, code.ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// True when the user chooses to go on.
        /// </summary>
        public static bool ShowWarning(Window owner, WarningCode code)
        {
            return Show(owner, code.ToString(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        public static void ShowError(Window owner, ErrorCode code, string param = null)
        {
            Show(owner, param == null ? code.ToString() : code + Environment.NewLine + param, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private static MessageBoxResult Show(Window owner, string text, MessageBoxButton button, MessageBoxImage image)
        {
            return owner == null
                ? MessageBox.Show(text, "", button, image)
                : MessageBox.Show(owner, text, "", button, image);
        }
    }
}

namespace MelviRix.Log
{
    public enum EventLogEntryType
    {
        Error
    }

    /// <summary>
    /// Appends one line per entry to Monitor.log in the temporary folder.
    /// </summary>
    public class LogWriter
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "Monitor.log");
        private readonly object sync = new object();

        private LogWriter()
        {
        }

        public static LogWriter Instance { get; } = new LogWriter();

        public void WriteToLog(Exception e)
        {
            WriteToLog(EventLogEntryType.Error, e.ToString());
        }

        public void WriteToLog(EventLogEntryType type, string message)
        {
            lock (sync)
            {
                File.AppendAllText(path, string.Format("{0:O}\t{1}\t{2}{3}", DateTime.Now, type, message, Environment.NewLine));
            }
        }
    }
}
