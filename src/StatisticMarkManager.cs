/*
 * Keeps a table of statistic mark settings, saves and loads it as a block file, and turns its rows
 * into report rows and chart marks. Each row names its reference channel twice: by number in
 * RefChNo and by name in RefChNoStr. The shared static RefChNoItems list, rebuilt by SetupChannel
 * from the current tags, translates between the two. Save and MakeReportData copy names from
 * numbers, and UpdateRefChNo copies numbers back from saved names, so SetupChannel has to run
 * first for either direction to find matches. MakeReportData hands each referenced row to
 * StatisticMarkValue for its computed value.
 */
using Newtonsoft.Json.Linq;
using MelviRix.BlockFile;
using MelviRix.Data.Core;
using MelviRix.Data.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace MelviRix.Monitor
{
    public class StatisticMarkManager : INotifyPropertyChanged
    {
        // 統計標注表格and数据相关

        public static List<NameValuePair<int>> RefChNoItems = new List<NameValuePair<int>>()
        {
            new NameValuePair<int>(" ", -1)
        };

        /// <summary>
        /// Choices for the cursor a mark is anchored to. MakeDataMark and CalcStatisticMarkValue
        /// treat any value other than REF_T1 as T2.
        /// </summary>
        public static List<NameValuePair<int>> BaseTimeItems = new List<NameValuePair<int>>
        {
            new NameValuePair<int>("T1", (int)BASE_TIME.REF_T1),
            new NameValuePair<int>("T2", (int)BASE_TIME.REF_T2)
        };

        /// <summary>
        /// The labels are read from Resource once, when the class is first used, so a later change
        /// of Resource.Culture does not relabel these entries.
        /// </summary>
        public static List<NameValuePair<int>> MarkTypeItems = new List<NameValuePair<int>>
        {
            new NameValuePair<int>(Resource.IDS_InstantValue, (int)STATISTICS_TYPE.Instantaneous),
            new NameValuePair<int>(Resource.IDS_AverageValue, (int)STATISTICS_TYPE.Average),
            new NameValuePair<int>(Resource.IDS_RateValue, (int)STATISTICS_TYPE.ChangeRateAndResponse),
            new NameValuePair<int>(Resource.IDS_Max, (int)STATISTICS_TYPE.Max),
            new NameValuePair<int>(Resource.IDS_Min, (int)STATISTICS_TYPE.Min),
            new NameValuePair<int>(Resource.IDS_RMS, (int)STATISTICS_TYPE.RMS),
        };

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initialize and Load replace this list wholesale. Replacing it does not raise
        /// PropertyChanged, so bindings see the new list only if OnPropertyChanged is called.
        /// </summary>
        public ObservableCollection<StatisticMarkSetting> SettingItemList
        {
            set; get;
        }

        public StatisticMarkManager()
        {
            SettingItemList = new ObservableCollection<StatisticMarkSetting>();
        }

        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Discards the current rows and builds twenty defaults with no reference channel (-1) and
        /// a color chosen by index; for example, index 4 gives No 5 and Name Mark05.
        /// </summary>
        public void Initialize()
        {
            SettingItemList = new ObservableCollection<StatisticMarkSetting>();

            for (int i = 0; i < 20; i++)
            {
                StatisticMarkSetting statData = new StatisticMarkSetting()
                {
                    No = i + 1,
                    Name = string.Format("Mark{0:D2}", i + 1),
                    RefChNo = -1,
                    markColor = GroupSetting.GetColor(i)
                };
                SettingItemList.Add(statData);
            }
        }

        /// <summary>
        /// A null or empty path returns false without writing. Otherwise each row's channel name is
        /// refreshed from its number first, so the file carries names that UpdateRefChNo can match
        /// later.
        /// </summary>
        public bool Save(string path)
        {
            bool retValue = !string.IsNullOrEmpty(path);

            if (retValue)
            {
                // ファイルに書込する前に、統計標注表格のデータ番号とデータ名称の対応関係を更新する
                for (int i = 0; i < SettingItemList.Count; i++)
                {
                    // Only a match with a non-empty name and a positive number counts. The blank
                    // entry (" ", -1) has a name but fails the number test, so an unset row gets
                    // an empty name.
                    NameValuePair<int> item = RefChNoItems
                                                .Where(n => n.Value == SettingItemList[i].RefChNo)
                                                .FirstOrDefault();
                    if (item.Name?.Length > 0 && item.Value > 0)
                    {
                        SettingItemList[i].RefChNoStr = item.Name;
                    }
                    else
                    {
                        SettingItemList[i].RefChNoStr = "";
                    }
                }

                retValue &= BlockFileTool.WriteFile<StatisticMarkManager>(path, this);
            }

            return retValue;
        }

        /// <summary>
        /// Succeeds only when the file exists and reads. The loaded instance's list then replaces
        /// the current one; on failure the current rows stay. Numbers read from the file are not
        /// remapped here.
        /// </summary>
        public bool Load(string path)
        {
            bool retValue = false;
            StatisticMarkManager manager = null;

            if (BlockFileTool.IsFileExistByExtName(path) && BlockFileTool.ReadFileByExtName<StatisticMarkManager>(path, out manager))
            {
                SettingItemList = manager.SettingItemList;
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Does the reverse of the refresh in Save: it looks up each row's stored name and takes
        /// that entry's number, so a channel is found by name even if its number differs in the
        /// current list. A name with no positive match clears both the number (-1) and the name.
        /// </summary>
        public void UpdateRefChNo()
        {
            // 統計標注表格のデータ番号を更新する
            for (int i = 0; i < SettingItemList.Count; i++)
            {
                NameValuePair<int> item = RefChNoItems
                                            .Where(n => n.Name == SettingItemList[i].RefChNoStr)
                                            .FirstOrDefault();
                if (item.Name?.Length > 0 && item.Value > 0)
                {
                    SettingItemList[i].RefChNo = item.Value;
                }
                else
                {
                    SettingItemList[i].RefChNo = -1;
                    SettingItemList[i].RefChNoStr = "";
                }
            }
        }

        /// <summary>
        /// Puts a fresh array under the MARK key, replacing any earlier value, and refreshes every
        /// row's channel name. It then adds one array per row whose RefChNo is positive, so rows
        /// without a channel are left out.
        /// </summary>
        public void MakeReportData(JObject obj, IDataProvider provider, long T1, long T2)
        {
            JArray jList = new JArray();

            obj["MARK"] = jList;

            // レポート作成前に、統計標注表格のデータ番号とデータ名称の対応関係を更新する
            for (int i = 0; i < SettingItemList.Count; i++)
            {
                NameValuePair<int> item = RefChNoItems
                                            .Where(n => n.Value == SettingItemList[i].RefChNo)
                                            .FirstOrDefault();
                if (item.Name?.Length > 0 && item.Value > 0)
                {
                    SettingItemList[i].RefChNoStr = item.Name;
                }
                else
                {
                    SettingItemList[i].RefChNoStr = "";
                }
            }

            for (int i = 0; i < SettingItemList.Count; i++)
            {
                StatisticMarkSetting statMark = SettingItemList[i];
                if (statMark.RefChNo > 0)
                {
                    JArray jMark = new JArray();
                    jMark.Add($"{statMark.No}");
                    jMark.Add(statMark.Name);
                    jMark.Add(statMark.RefChNoStr);
                    jMark.Add(((LVRTBaseTimes)statMark.BaseTime).ToString());
                    // An unrecognized type gets the instantaneous label here.
                    if (statMark.MarkType == (int)STATISTICS_TYPE.Instantaneous)
                    {
                        jMark.Add(Resource.IDS_InstantValue);
                    }
                    else if (statMark.MarkType == (int)STATISTICS_TYPE.Average)
                    {
                        jMark.Add(Resource.IDS_AverageValue);
                    }
                    else if (statMark.MarkType == (int)STATISTICS_TYPE.ChangeRateAndResponse)
                    {
                        jMark.Add(Resource.IDS_RateValue);
                    }
                    else if (statMark.MarkType == (int)STATISTICS_TYPE.Max)
                    {
                        jMark.Add(Resource.IDS_Max);
                    }
                    else if (statMark.MarkType == (int)STATISTICS_TYPE.Min)
                    {
                        jMark.Add(Resource.IDS_Min);
                    }
                    else if (statMark.MarkType == (int)STATISTICS_TYPE.RMS)
                    {
                        jMark.Add(Resource.IDS_RMS);
                    }
                    else
                    {
                        jMark.Add(Resource.IDS_InstantValue);
                    }
                    // The raw setting values are written with two decimals; for example, 12.5
                    // becomes "12.50".
                    jMark.Add(statMark.T.ToString("F2"));
                    jMark.Add(statMark.DeltaT1.ToString("F2"));
                    jMark.Add(statMark.DeltaT2.ToString("F2"));
                    jMark.Add(statMark.ScaleMax.ToString("F2"));
                    jMark.Add(statMark.ScaleMin.ToString("F2"));

                    // マークデータ値
                    string markValue = CalcStatisticMarkValue(provider, T1, T2, statMark);
                    // The value text is empty when no tag has the row's channel number.
                    jMark.Add(markValue);

                    // Packs the color as blue, green and red from high byte to low: B=0x30,
                    // G=0x20, R=0x10 gives 0x302010.
                    int iColor = statMark.markColor.B;
                    iColor <<= 8;
                    iColor += statMark.markColor.G;
                    iColor <<= 8;
                    iColor += statMark.markColor.R;
                    jMark.Add(iColor);

                    jList.Add(jMark);
                }
            }
        }

        /// <summary>
        /// Rebuilds the static list in place, restoring the blank entry with -1 first and then
        /// adding one entry per tag. Every manager instance and every binding to the list sees the
        /// change.
        /// </summary>
        public static void SetupChannel(List<TagInfo> tags)
        {
            RefChNoItems.Clear();
            RefChNoItems.Add(new NameValuePair<int>(" ", -1));
            tags.ForEach(t =>
            {
                RefChNoItems.Add(new NameValuePair<int>(t.tagNo, t.channelInfo.no));
            });
        }

        /// <summary>
        /// Times are divided by 1000 and scale limits by 100; for example, DeltaT1 500 gives 0.5
        /// and ScaleMax 90 gives 0.9. The type is shifted up by one, and refT1 is true only for
        /// REF_T1.
        /// </summary>
        public static MarkLVRTStatisticsParam Convert(StatisticMarkSetting setting)
        {
            var p = new MarkLVRTStatisticsParam()
            {
                color = setting.markColor,
                deltaT1 = setting.DeltaT1 / 1000.0,
                deltaT2 = setting.DeltaT2 / 1000.0,
                refT1 = setting.BaseTime == (int)BASE_TIME.REF_T1,
                lowerLimit = setting.ScaleMin / 100.0,
                upperLimit = setting.ScaleMax / 100.0,
                type = setting.MarkType + 1,
                timespan = setting.T / 1000.0,
                offsetY = 0.7,
                displayNoteLeft = false,
                extraInfo = ""
            };
            return p;
        }

        /// <summary>
        /// Anchors the mark at T1 or T2 and places it in the group that shows the reference
        /// channel. groupMask is a single bit, so group 2 gives 4. An offsetY of zero keeps
        /// Convert's value. If no wave shows the channel, group 0 and wave -1 are used.
        /// </summary>
        public static DataMark MakeDataMark(DisplaySetting dispSetting, StatisticMarkSetting markSetting, long T1, long T2, DateTime T1Time, DateTime T2Time, double offsetY = 0)
        {
            MarkLVRTStatisticsParam p = Convert(markSetting);
            if (offsetY != 0)
            {
                p.offsetY = offsetY;
            }
            int groupNo, chNo;
            GetStatisticMarkWaveNo(dispSetting, markSetting.RefChNo, out groupNo, out chNo);
            string label = DataMarkHelper.MakeMarkLVRTStatisticsParam(chNo, markSetting.No, p);

            var mark = new DataMark()
            {
                dataNo = markSetting.BaseTime == (int)BASE_TIME.REF_T1 ? T1 : T2,
                dataTime = markSetting.BaseTime == (int)BASE_TIME.REF_T1 ? T1Time : T2Time,
                groupMask = 1L << groupNo,
                label = label,
                MarkNo = -1,
                time = DateTime.Now
            };

            return mark;
        }

        /// <summary>
        /// Scans groups, then waves, and keeps the first wave with the given logical channel
        /// number; the loop conditions stop both loops once waveNo is set.
        /// </summary>
        private static void GetStatisticMarkWaveNo(DisplaySetting setting, int chNo, out int groupNo, out int waveNo)
        {
            groupNo = 0;
            waveNo = -1;
            for (int i = 0; i < setting.groups.Length && waveNo < 0; ++i)
            {
                for (int j = 0; j < setting.groups[i].waves.Length && waveNo < 0; ++j)
                {
                    if (setting.groups[i].waves[j].logicalChNo == chNo)
                    {
                        groupNo = i;
                        waveNo = j;
                    }
                }
            }
        }

        /// <summary>
        /// The tag's position in provider.Tags serves as the channel index. The cursor is T2 unless
        /// the base time is REF_T1.
        /// </summary>
        private string CalcStatisticMarkValue(IDataProvider provider, long T1, long T2, StatisticMarkSetting mark)
        {
            string sValue = "";

            TagInfo markTag = provider.Tags.Where(t => t.channelInfo.no == mark.RefChNo).FirstOrDefault();
            if (null != markTag)
            {
                // データ番号(通道No.)に該当するチャンネルのTAGを取得
                int index = provider.Tags.IndexOf(markTag);

                // データ番号(通道No.)に該当するチャンネルを取得
                IChannel ch = provider.GetChannel(index);

                long tNo = mark.BaseTime == (int)BASE_TIME.REF_T1 ? T1 : T2;
                StatisticMarkValue smv = new StatisticMarkValue(provider, ch, tNo, mark);
                sValue = smv.CalcMarkValue();
            }

            return sValue;
        }
    }
}
