// MelviRix.Math, standing in for the maker's math assembly. The settings classes (MathSetting,
// TagConfig, Variable, MathConfig, MathCalculationEx) are real data classes. HistoryMathEngine
// is a plain stand-in for the expression engine: it evaluates nothing, hands back the source
// provider and reports progress. MathTagInfoSettingPanel is a plain UI stand-in with an OK
// button.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelviRix.Data.Core;
using Newtonsoft.Json;

#pragma warning disable 67 // the stand-in panel never asks for the cursors

namespace MelviRix.Math
{
    public delegate void GetCursorEventHandler(out long cursorA, out long cursorB);

    public class Variable
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// One math channel: its expression and the tag its results are shown under.
    /// </summary>
    public class TagConfig
    {
        private const int MathChNoBase = 10001;

        public bool isInUse;
        public string expression = "";
        public TagInfo tagInfo;

        public bool IsWorkingTag()
        {
            return isInUse && !string.IsNullOrWhiteSpace(expression);
        }

        public TagConfig Clone()
        {
            return JsonConvert.DeserializeObject<TagConfig>(JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// Math channel numbers lie above the measured ones: index 0 (shown as A1) is 10001.
        /// </summary>
        public static int MakeMathChNo(int index)
        {
            return MathChNoBase + index;
        }
    }

    /// <summary>
    /// Starts with TagCount unused math channels A1, A2, ... and the variables T1 and T2 at -1.
    /// </summary>
    public class MathSetting
    {
        private const int TagCount = 200;

        public List<TagConfig> Tags { get; set; }
        public List<Variable> Values { get; set; }
        public long StartNo { get; set; }
        public long EndNo { get; set; }

        public MathSetting()
        {
            Tags = Enumerable.Range(0, TagCount).Select(i => new TagConfig { tagInfo = MakeTag(i) }).ToList();
            Values = new List<Variable> { new Variable { Name = "T1", Value = -1 }, new Variable { Name = "T2", Value = -1 } };
            StartNo = -1;
            EndNo = -1;
        }

        public MathSetting Clone()
        {
            return JsonConvert.DeserializeObject<MathSetting>(JsonConvert.SerializeObject(this),
                new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
        }

        private static TagInfo MakeTag(int index)
        {
            TagInfo tag = new TagInfo { index = (short)index, tagNo = "A" + (index + 1), tagComment = "A" + (index + 1) };
            tag.channelInfo.no = TagConfig.MakeMathChNo(index);
            tag.channelInfo.tagNo = tag.tagNo;
            return tag;
        }
    }

    public class MathConfig
    {
        public List<TagConfig> TagList { get; set; } = new List<TagConfig>();
    }

    public class MathCalculationEx
    {
        public bool FastMode { get; set; }
    }

    public class HistoryMathEngine
    {
        public HistoryMathEngine(bool a, bool b)
        {
        }

        public bool TLOGCalcEnable { get; set; }
        public bool NADataUsePreValue { get; set; }

        public IDataProvider Setup(string dataFile, long startNo, long endNo, List<string> variableNames, List<double> variableValues,
            IDataProvider provider, MathConfig config, MathCalculationEx calc, long dataNum)
        {
            return provider;
        }

        public void StartMath(bool x)
        {
        }

        /// <summary>
        /// Reports progress from 0 to 100 through the worker.
        /// </summary>
        public void Execute(BackgroundWorker work, long startNo, long endNo)
        {
            for (int progress = 0; progress <= 100; progress += 50)
            {
                work.ReportProgress(progress);
            }
        }

        public void StopMath()
        {
        }

        public void ClearCacheFile()
        {
        }

        /// <summary>
        /// Nothing is computed, so there is never a cache to save or load.
        /// </summary>
        public bool SaveCacheFile(Stream stream)
        {
            return false;
        }

        public bool LoadCacheFile(string path, Stream stream)
        {
            return false;
        }

        public static string MakeCacheFilePath(string dataFile)
        {
            return Path.ChangeExtension(dataFile, ".mcache");
        }
    }

    public class MathTagInfoSettingPanel : UserControl
    {
        public MathTagInfoSettingPanel()
        {
            Button ok = new Button { Content = "OK", Width = 80, Margin = new Thickness(8) };
            ok.Click += (sender, e) =>
            {
                OKClickEvent?.Invoke();
                Dialog?.Close();
            };
            Content = ok;
        }

        public event GetCursorEventHandler GetCursorEvent;

        public Action OKClickEvent { get; set; }
        public Window Dialog { get; set; }

        public void Setup(MathCalculationEx calc, List<TagInfo> tags, MathSetting setting, long originNo, long endNo, long cursorA, long cursorB)
        {
        }
    }
}
