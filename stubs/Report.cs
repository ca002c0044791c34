// MelviRix.Report, standing in for the maker's report assembly: instead of a Word document, the
// report makers gather the report's data into a JObject and write it as JSON to
// ReportOutputFilePath (by default report.json in the setting's ResourceDictionary folder).
// MelviRix.Report.Core holds the print types that the library only passes through.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviRix.Data.Core;
using Newtonsoft.Json.Linq;

namespace MelviRix.Report
{
    public class ReportSetting
    {
        /// <summary>
        /// The folder of the report's resources, such as trend.png.
        /// </summary>
        public string ResourceDictionary { get; set; }
    }

    public enum ReportErrorCode
    {
        Success,
        FailedToOpenOrgFile,
        FailedToCreateNewFile
    }

    public class ReportMaker
    {
        protected JObject report;
        private ReportSetting setting;

        public static string ReportOutputFilePath { get; set; }

        public void Setup(ReportSetting setting, int groupNo)
        {
            this.setting = setting;
            report = new JObject { ["GROUP"] = groupNo };
            if (string.IsNullOrEmpty(ReportOutputFilePath))
            {
                ReportOutputFilePath = Path.Combine(setting.ResourceDictionary ?? "", "report.json");
            }
        }

        /// <summary>
        /// Fails when the resource folder is missing.
        /// </summary>
        public ReportErrorCode PreMakeReport()
        {
            return Directory.Exists(setting.ResourceDictionary) ? ReportErrorCode.Success : ReportErrorCode.FailedToOpenOrgFile;
        }

        public void MakeReportInfoData()
        {
            report["INFO"] = new JObject { ["CREATED"] = DateTime.Now };
        }

        public void MakeReportTrendImageData(string fileName)
        {
            report["TREND"] = Path.Combine(setting.ResourceDictionary, fileName);
        }

        /// <summary>
        /// The channel settings are not handed to the maker, so their section stays empty.
        /// </summary>
        public void MakeReportChannelSettingData()
        {
            report["CHANNEL"] = new JArray();
        }

        public void MakeCurosrData(bool makeCursorData)
        {
            report["CURSOR"] = makeCursorData;
        }

        /// <summary>
        /// One row per channel: monitor group, display group, tag, min, max, average, RMS.
        /// </summary>
        public void MakeDataStatisticData(List<StatisticResult> results, LabelMode labelMode, int timeMode)
        {
            report["STATISTIC"] = new JArray((results ?? new List<StatisticResult>()).SelectMany(r => r.Channels.Select(c =>
                new JArray(r.MonitorGroupNo, r.GroupNo, Label(c.Tag, labelMode), c.Min, c.Max, c.Average, c.Rms))));
        }

        /// <summary>
        /// One row per alarm: tag, level, type, on time, off time (empty while still on).
        /// </summary>
        public void MakeAlarmData(IEnumerable<AlarmInfo> alarms, LabelMode labelMode, int timeMode)
        {
            report["ALARM"] = new JArray((alarms ?? Enumerable.Empty<AlarmInfo>()).Select(a =>
                new JArray(Label(a.TagInfo, labelMode), a.AlarmLevel, (int)a.AlarmType, a.AlarmOnTime,
                    a.AlarmOffDataNo < 0 ? "" : a.AlarmOffTime.ToString("O"))));
        }

        public ReportErrorCode PostMakeReport()
        {
            try
            {
                File.WriteAllText(ReportOutputFilePath, report.ToString());
                return ReportErrorCode.Success;
            }
            catch (IOException)
            {
                return ReportErrorCode.FailedToCreateNewFile;
            }
        }

        private static string Label(TagInfo tag, LabelMode labelMode)
        {
            return labelMode == LabelMode.Channel ? "CH" + tag.channelInfo.no : labelMode == LabelMode.Tag ? tag.tagNo : tag.tagComment;
        }
    }

    public class LVRTReportMaker : ReportMaker
    {
        /// <summary>
        /// The report's data, so that callers can add sections before PostMakeReport.
        /// </summary>
        public JObject GetReportObj()
        {
            return report;
        }
    }
}

namespace MelviRix.Report.Core
{
    public class PrintSetting
    {
    }

    public class StatisticDataModel
    {
    }
}
