/*
 * Covers StatisticMarkManager from start to finish. This includes its twenty initial rows,
 * rebinding rows by channel name, and the report values it computes from a memory data provider.
 * It also covers the DataMark it builds for a row and the setter rules of the time offsets.
 * Finally, a test has the model place marks on the trend, edit and delete one, and rebuild them.
 * SetupChannel fills a list shared by the whole class, so each test that reads it sets it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Data.Utility;
using MelviRix.Monitor;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// One class, so the tests sharing StatisticMarkManager's static channel list run one by one.
    /// </summary>
    public class StatisticMarkTests
    {
        /// <summary>
        /// Builds a tag on the given channel number with unit V and two decimals, which gives
        /// report values such as "7.00 V".
        /// </summary>
        private static TagInfo Tag(int chNo, string tagNo)
        {
            var tag = new TagInfo { tagNo = tagNo };
            tag.channelInfo.no = chNo;
            tag.channelInfo.unit = "V";
            tag.channelInfo.decimalPoint = 2;
            return tag;
        }

        [Fact]
        public void InitializeMakesTwentyUnboundRows()
        {
            var manager = new StatisticMarkManager();

            manager.Initialize();

            // Rows are named Mark01 to Mark20, and RefChNo -1 marks a row as bound to no channel.
            Assert.Equal(20, manager.SettingItemList.Count);
            Assert.Equal("Mark01", manager.SettingItemList[0].Name);
            Assert.Equal("Mark20", manager.SettingItemList[19].Name);
            Assert.All(manager.SettingItemList, m => Assert.Equal(-1, m.RefChNo));
        }

        [Fact]
        public void UpdateRefChNoRebindsRowsByChannelName()
        {
            var manager = new StatisticMarkManager();
            manager.Initialize();
            // Row 0 names I1, which is on channel 4 in the list below. Row 1 names a channel that
            // is absent, so after rebinding it drops its old channel 9 and its name is cleared.
            manager.SettingItemList[0].RefChNoStr = "I1";
            manager.SettingItemList[1].RefChNoStr = "Gone";
            manager.SettingItemList[1].RefChNo = 9;
            StatisticMarkManager.SetupChannel(new List<TagInfo> { Tag(3, "U1"), Tag(4, "I1") });

            manager.UpdateRefChNo();

            Assert.Equal(4, manager.SettingItemList[0].RefChNo);
            Assert.Equal(-1, manager.SettingItemList[1].RefChNo);
            Assert.Equal("", manager.SettingItemList[1].RefChNoStr);
        }

        [Fact]
        public void ReportDataHasTheComputedValueOfEachBoundMark()
        {
            // Channel 3 holds value n at data number n, 0.1 s apart; every mark looks 200 ms past
            // its base cursor, 100 ms either side.
            var tags = new List<TagInfo> { Tag(3, "U1") };
            // Twenty samples at 0.1 s, where sample n holds the value n, as the appended range
            // shows.
            var provider = new MemDataProvider(tags, 0, new DateTime(2026, 1, 1), 0.1, 20, false, false);
            provider.GetChannel(0).AppendData(0, Enumerable.Range(0, 20).Select(n => (float)n).ToList());
            StatisticMarkManager.SetupChannel(tags);
            var manager = new StatisticMarkManager();
            manager.Initialize();
            var types = new[] { STATISTICS_TYPE.Instantaneous, STATISTICS_TYPE.Average, STATISTICS_TYPE.Max, STATISTICS_TYPE.Min,
                STATISTICS_TYPE.RMS, STATISTICS_TYPE.ChangeRateAndResponse };
            for (int i = 0; i < types.Length; i++)
            {
                manager.SettingItemList[i].RefChNo = 3;
                manager.SettingItemList[i].MarkType = (int)types[i];
                manager.SettingItemList[i].T = 200;
                manager.SettingItemList[i].DeltaT1 = 100;
                manager.SettingItemList[i].DeltaT2 = 100;
            }
            // Only row 1 measures from T2; the other rows keep the default base.
            manager.SettingItemList[1].BaseTime = (int)BASE_TIME.REF_T2;
            manager.SettingItemList[0].markColor = new ColorValue(255, 0x12, 0x34, 0x56);
            var report = new JObject();

            // Taking 5 and 10 as the T1 and T2 data numbers, 200 ms is two samples. Instantaneous
            // at 5 + 2 = 7 gives 7, and the T2-based average over 11 to 13 gives 12. Max and min
            // over 6 to 8 give 8 and 6, and RMS is sqrt((36 + 49 + 64) / 3) ≈ 7.05. A slope of 1
            // per 0.1 s is 10 V/s.
            manager.MakeReportData(report, provider, 5, 10);

            // Column 10 holds the formatted value. Columns 0 to 3 hold the row number, name,
            // channel tag and base cursor. Column 11 holds the color, where 0x12, 0x34 and 0x56
            // come back as 0x563412 with the last component highest.
            var rows = ((JArray)report["MARK"]).Cast<JArray>().ToList();
            Assert.Equal(new[] { "7.00 V", "12.00 V", "8.00 V", "6.00 V", "7.05 V", "10.0000 V/s\r\n160.00ms" },
                rows.Select(r => (string)r[10]));
            Assert.Equal(new[] { "1", "Mark01", "U1", "T1" }, rows[0].Take(4).Select(v => (string)v));
            Assert.Equal("T2", (string)rows[1][3]);
            Assert.Equal(0x563412, (int)rows[0][11]);
        }

        [Fact]
        public void DataMarkSitsOnTheChannelsGroupAtTheBaseCursor()
        {
            // Channel 7 is wave 3 of group 1, so the group mask is 1 << 1 = 2.
            var setting = new DisplaySetting(2, 4);
            setting.groups[1].waves[3].logicalChNo = 7;
            var mark = new StatisticMarkSetting { No = 5, RefChNo = 7, BaseTime = (int)BASE_TIME.REF_T2, T = 300 };

            // With a T2 base, the mark takes the second data number, 20, and the second time.
            DataMark dataMark = StatisticMarkManager.MakeDataMark(setting, mark, 10, 20, DateTime.MinValue, new DateTime(2026, 1, 2));

            Assert.Equal(20, dataMark.dataNo);
            Assert.Equal(new DateTime(2026, 1, 2), dataMark.dataTime);
            Assert.Equal(2, dataMark.groupMask);
            Assert.True(DataMarkHelper.TryParseMarkLVRTStatisticsParam(dataMark.label, out int waveNo, out int markNo, out var p));
            Assert.Equal(new[] { 3, 5 }, new[] { waveNo, markNo });
            Assert.False(p.refT1);
            // T = 300 ms appears in the label as a 0.3 s timespan, and refT1 is false because the
            // base is T2.
            Assert.Equal(0.3, p.timespan);
            Assert.Equal(0.7, p.offsetY);
        }

        [Fact]
        public void TimeOffsetsIgnoreNegativesAndAreNeverBothZero()
        {
            var mark = new StatisticMarkSetting();

            // The negative value is ignored and the default of 10 is kept.
            mark.DeltaT1 = -5;
            Assert.Equal(10, mark.DeltaT1);
            // Both offsets at zero are not allowed, so setting DeltaT2 to 0 after DeltaT1 is 0
            // leaves DeltaT2 at 0.1.
            mark.DeltaT1 = 0;
            mark.DeltaT2 = 0;

            Assert.Equal(0, mark.DeltaT1);
            Assert.Equal(0.1, mark.DeltaT2);
        }

        [Fact]
        public void StatisticMarksFollowTheirRowsOnTheTrend()
        {
            // Keys 0 and 1 go to the T1 and T2 cursor marks at data numbers 10 and 20. Statistic
            // marks built later get keys above 1, which the lookups below rely on.
            var setting = new DisplaySetting(1, 4);
            setting.groups[0].waves[0].logicalChNo = 3;
            setting.AddMark(new DataMark { dataNo = 10, label = DataMarkHelper.MakeMarkParam("T1", invisibleInTrend: false, visibleInSpectrum: true), MarkNo = -1 });
            setting.AddMark(new DataMark { dataNo = 20, label = DataMarkHelper.MakeMarkParam("T2", invisibleInTrend: false, visibleInSpectrum: true), MarkNo = -1 });
            var model = new TestModel();
            model.Show(setting);
            var rows = model.GetStatisticMarkMgr().SettingItemList;
            rows[0].RefChNo = 3;
            rows[1].RefChNo = 3;
            rows[1].BaseTime = (int)BASE_TIME.REF_T2;

            // Rows 0 and 1 are both bound, so one statistic mark appears at each cursor.
            model.ConstructStatisticMark();
            int first = setting.dataMarks.Single(m => m.Value.dataNo == 10 && m.Key > 1).Key;
            int second = setting.dataMarks.Single(m => m.Value.dataNo == 20 && m.Key > 1).Key;
            // The label of the first mark is rewritten with a 0.5 s timespan. UpdateStatisticMark
            // must copy this back into row 0 as T = 500 ms.
            var moved = StatisticMarkManager.Convert(rows[0]);
            moved.timespan = 0.5;
            DataMark mark = setting.dataMarks[first];
            mark.label = DataMarkHelper.MakeMarkLVRTStatisticsParam(0, 1, moved);
            setting.dataMarks[first] = mark;
            model.UpdateStatisticMark(first);
            // Deleting the mark unbinds row 0. The rebuild then leaves only the two cursors and
            // the mark of row 1.
            model.DeleteStatisticMark(setting.dataMarks[first]);
            model.ConstructStatisticMark();

            Assert.Equal(500, rows[0].T);
            Assert.Equal(-1, rows[0].RefChNo);
            Assert.Equal(new[] { 0, 1, second }, setting.dataMarks.Keys.OrderBy(k => k));
        }
    }
}
