// Small working replacement for the helpers of the maker's MelviRix.Data.Core assembly: mark
// labels, value text, and display settings built from the providers' tags.
//
// Mark labels are plain text fields separated by ';':
//   LVRTSTAT;<channel no>;<statistic mark no>;<MarkLVRTStatisticsParam as JSON>
//   MARK;<mark no>;<invisible in trend 1/0>;<visible in spectrum 1/0>
// Each TryParse reads back only its own kind of label.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MelviRix.Data.Utility;
using Newtonsoft.Json;

namespace MelviRix.Data.Core
{
    public static class DataMarkHelper
    {
        private const string LvrtStatisticsKind = "LVRTSTAT";
        private const string MarkKind = "MARK";

        public static string MakeMarkLVRTStatisticsParam(int chNo, int markNo, MarkLVRTStatisticsParam p)
        {
            return string.Join(";", LvrtStatisticsKind, chNo, markNo, JsonConvert.SerializeObject(p));
        }

        public static bool TryParseMarkLVRTStatisticsParam(string label, out int chNo, out int markNo, out MarkLVRTStatisticsParam p)
        {
            p = null;
            markNo = -1;
            string[] fields = SplitLabel(label, LvrtStatisticsKind);
            if (fields == null || !int.TryParse(fields[1], out chNo) || !int.TryParse(fields[2], out markNo))
            {
                chNo = -1;
                return false;
            }

            try
            {
                p = JsonConvert.DeserializeObject<MarkLVRTStatisticsParam>(fields[3]);
            }
            catch (JsonException)
            {
                p = null;
            }
            return p != null;
        }

        public static string MakeMarkParam(string markNo, bool invisibleInTrend, bool visibleInSpectrum)
        {
            return string.Join(";", MarkKind, markNo, invisibleInTrend ? 1 : 0, visibleInSpectrum ? 1 : 0);
        }

        /// <summary>
        /// isGroupMark is true when the mark is drawn in the trend, isVMark when it is shown in
        /// the spectrum.
        /// </summary>
        public static bool TryParseMarkParam(string label, out string markNo, out bool isGroupMark, out bool isVMark)
        {
            string[] fields = SplitLabel(label, MarkKind);
            markNo = fields == null ? "" : fields[1];
            isGroupMark = fields != null && fields[2] == "0";
            isVMark = fields != null && fields[3] == "1";
            return fields != null;
        }

        /// <summary>
        /// The four fields of a label of the given kind, or null for any other text.
        /// </summary>
        private static string[] SplitLabel(string label, string kind)
        {
            string[] fields = (label ?? "").Split(new[] { ';' }, 4);
            return fields.Length == 4 && fields[0] == kind ? fields : null;
        }
    }

    public static class DataHelper
    {
        public const int NUM_WavePerGroup = 50;

        /// <summary>
        /// The value with deciPos decimals, a space and the unit; a missing value (NaN) gives
        /// "-----". The status and the last argument do not change the text.
        /// </summary>
        public static string ConvertValueToString(double value, DataStatus status, int deciPos, string unit, int x)
        {
            string text = double.IsNaN(value) ? "-----" : value.ToString("F" + System.Math.Max(0, deciPos), CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(unit) ? text : text + " " + unit;
        }
    }

    /// <summary>
    /// A built setting puts the tags in order into groups of wavePerGroup waves. A data file's
    /// setting is kept beside it with the extension .pts.
    /// </summary>
    public static class DisplaySettingHelper
    {
        public static bool LoadDisplaySetting(DisplaySetting setting, string dataFilePath)
        {
            string path = Path.ChangeExtension(dataFilePath, ".pts");
            return File.Exists(path) && setting.Load(path);
        }

        public static void SaveDisplaySetting(DisplaySetting setting, string dataFilePath)
        {
            setting.Save(Path.ChangeExtension(dataFilePath, ".pts"));
        }

        public static DisplaySetting Clone(DisplaySetting setting)
        {
            DisplaySetting copy = new DisplaySetting(0, 0);
            copy.Parse(setting.GetBytes());
            return copy;
        }

        public static WaveSetting Clone(WaveSetting wave)
        {
            return JsonConvert.DeserializeObject<WaveSetting>(JsonConvert.SerializeObject(wave));
        }

        public static DisplaySetting ConstructDisplaySetting(IDataProvider provider, int maxChNum, int wavePerGroup, LabelMode labelMode, bool timeMode, bool autoX)
        {
            DisplaySetting setting = Construct(provider.Tags, maxChNum, wavePerGroup, labelMode, timeMode);
            setting.autoX = autoX;
            return setting;
        }

        /// <summary>
        /// One setting over the tags of all providers, in provider order.
        /// </summary>
        public static DisplaySetting ConstructDisplaySetting(List<IDataProvider> providers, int maxChNum, int wavePerGroup, LabelMode labelMode, bool timeMode)
        {
            return Construct(providers.SelectMany(p => p.Tags).ToList(), maxChNum, wavePerGroup, labelMode, timeMode);
        }

        /// <summary>
        /// Waves whose channel the provider lacks are cleared; a group without waves left is unused.
        /// </summary>
        public static void CheckDisplaySetting(IDataProvider provider, DisplaySetting setting)
        {
            HashSet<int> channels = new HashSet<int>(provider.Tags.Select(t => t.channelInfo.no));
            foreach (GroupSetting group in setting.groups)
            {
                foreach (WaveSetting wave in group.waves.Where(w => !channels.Contains(w.logicalChNo)))
                {
                    wave.use = false;
                    wave.logicalChNo = -1;
                }
                group.use = group.waves.Any(w => w.use);
            }
        }

        public static bool LackDisplaySetting(List<IDataProvider> providers, List<DisplaySetting> settings)
        {
            return settings == null || settings.Count < providers.Count;
        }

        /// <summary>
        /// A copy of the merged setting that keeps only the provider's own channels.
        /// </summary>
        public static DisplaySetting ExtractDisplaySetting(IDataProvider provider, DisplaySetting merged)
        {
            DisplaySetting setting = Clone(merged);
            CheckDisplaySetting(provider, setting);
            return setting;
        }

        /// <summary>
        /// Starts from the first setting; an unused wave slot is filled from the first later
        /// setting that uses it.
        /// </summary>
        public static DisplaySetting MergeDisplaySetting(List<DisplaySetting> settings)
        {
            DisplaySetting merged = Clone(settings[0]);
            foreach (DisplaySetting setting in settings.Skip(1))
            {
                for (int g = 0; g < merged.groups.Length && g < setting.groups.Length; g++)
                {
                    for (int w = 0; w < merged.groups[g].waves.Length && w < setting.groups[g].waves.Length; w++)
                    {
                        if (!merged.groups[g].waves[w].use && setting.groups[g].waves[w].use)
                        {
                            merged.groups[g].waves[w] = Clone(setting.groups[g].waves[w]);
                            merged.groups[g].use = true;
                        }
                    }
                }
            }
            return merged;
        }

        /// <summary>
        /// True when the group shows at least one channel that the provider has.
        /// </summary>
        public static bool CheckGroupChannels(IDataProvider provider, DisplaySetting setting, int groupNo)
        {
            return setting.groups[groupNo].waves.Any(w => w.use && provider.Tags.Any(t => t.channelInfo.no == w.logicalChNo));
        }

        /// <summary>
        /// At most maxChNum tags, wavePerGroup to a group. There are always maxChNum / wavePerGroup
        /// groups, used or not, so the settings of one recording's files line up by group.
        /// </summary>
        internal static DisplaySetting Construct(List<TagInfo> tags, int maxChNum, int wavePerGroup, LabelMode labelMode, bool timeMode)
        {
            int chNum = System.Math.Min(tags.Count, maxChNum);
            DisplaySetting setting = new DisplaySetting(maxChNum / wavePerGroup, wavePerGroup);
            setting.labelMode = labelMode;
            setting.timeMode = timeMode ? 1 : 0;
            for (int i = 0; i < chNum; i++)
            {
                GroupSetting group = setting.groups[i / wavePerGroup];
                WaveSetting wave = group.waves[i % wavePerGroup];
                group.use = true;
                wave.use = true;
                wave.logicalChNo = tags[i].channelInfo.no;
                wave.scaleMax = tags[i].channelInfo.max;
                wave.scaleMin = tags[i].channelInfo.min;
            }
            return setting;
        }
    }
}
