using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Math;
using MelviRix.Message;
using MelviRix.Monitor;
using MelviRix.WPF.Controls.Monitor;

namespace Monitor.Tests
{
    /// <summary>
    /// Data files in the stubs' plain format (stubs/DataFileAccess.cs), in new temporary folders.
    /// </summary>
    internal static class DataFiles
    {
        internal static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "monitor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Channel 1 "U1" (V, alarm level 1 above 5) and channel 2 "I1" (A), one line of samples
        /// each 0.1 s from data number 100, and a mark at 101.
        /// </summary>
        internal static string Write(string dir, string name, Guid id, params string[] samples)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, new[]
            {
                "MRDATA", "id=" + id, "serial=SN01", "origin=100", "time=2026-01-01T00:00:00", "interval=0.1",
                "tag=1|U1|voltage|V|2|1:5", "tag=2|I1|current|A|3", "mark=101|T1", "data"
            }.Concat(samples));
            return path;
        }
    }

    /// <summary>
    /// Reaches the model's protected parts the way its open path does.
    /// </summary>
    internal class TestModel : FileViewDataModel
    {
        internal MathSetting MathSetting => mathSetting;

        internal bool MathExecuted { set => mathExecuted = value; }

        internal ErrorCode Open(params string[] files)
        {
            dataFiles = files.ToList();
            return ConstructHistoryDataProvider();
        }

        internal void Show(DisplaySetting setting)
        {
            monitorGroups = new List<SMonitorGroupInfo> { new SMonitorGroupInfo { DisplaySetting = setting, MonitorGroupNo = 1 } };
        }
    }
}
