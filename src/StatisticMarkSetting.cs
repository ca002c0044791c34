/*
 * Holds one statistic mark's settings as a row for the mark grid. Plain auto-properties and the
 * markColor ColorValue form the stored data, and DeltaT1 and DeltaT2 check their input. MarkColor
 * and SampleImage are computed views that IgnoreDataMember keeps out of data-contract
 * serialization. Only the MarkColor setter raises PropertyChanged itself; other changes are
 * announced by callers through the public OnPropertyChanged.
 */
using MelviRix.Data.Core;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;

namespace MelviRix.Monitor
{
    /// <summary>
    /// 统计式标注设置参数
    /// </summary>
    public class StatisticMarkSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// Length limit that the panel's name-numbering tool cuts generated names to.
        /// </summary>
        public const int NameMaxLen = 32;

        #region 序列化数据

        /// <summary>
        /// 标注序号
        /// </summary>
        public int No { get; set; }

        /// <summary>
        /// 标注名称，用于Labview接口
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 参考通道序号，用于Labview接口
        /// </summary>
        public int RefChNo { get; set; }

        public string RefChNoStr { get; set; }

        /// <summary>
        /// 标注统计基准点，用于Labview接口
        /// </summary>
        public int BaseTime { get; set; }

        /// <summary>
        /// 标注显示方式，用于Labview接口
        /// </summary>
        public int MarkType { get; set; }

        /// <summary>
        /// 标注时间，用于Labview接口
        /// </summary>
        public double T { get; set; }

        private double deltaT1;

        /// <summary>
        /// 标注时间偏移，用于统计，用于Labview接口
        /// </summary>
        public double DeltaT1
        {
            get
            {
                return deltaT1;
            }
            // Negative input is ignored and the old value kept; if both offsets are then 0, this
            // one becomes 0.1, so with deltaT2 at 0, setting DeltaT1 = 0 stores 0.1.
            set
            {
                if (value >= 0)
                { 
                    deltaT1 = value;
                }

                if (deltaT1 <= 0 && deltaT2 <= 0)
                {
                    deltaT1 = 0.1;
                }
            }
        }

        private double deltaT2;

        /// <summary>
        /// 标注时间偏移，用于统计，用于Labview接口
        /// </summary>
        public double DeltaT2
        {
            get
            { 
                return deltaT2;
            }
            // Mirror of DeltaT1: negative input is ignored, and when both offsets would be 0 it is
            // this offset that is raised to 0.1.
            set
            {
                if (value >= 0)
                {
                    deltaT2 = value;
                }

                if (deltaT1 <= 0 && deltaT2 <= 0)
                {
                    deltaT2 = 0.1;
                }
            }
        }
        /// <summary>
        /// 上限刻度百分比，用于Labview接口
        /// </summary>
        public double ScaleMax { get; set; }

        /// <summary>
        /// 下限刻度百分比，用于Labview接口
        /// </summary>
        public double ScaleMin { get; set; }

        /// <summary>
        /// 颜色，用于WpfMonitor
        /// </summary>
        public ColorValue markColor { get; set; }

        #endregion

        #region 非序列化数据

        /// <summary>
        /// 线条颜色，用于WpfMonitor
        /// Computed brush over the serialized markColor field; this member is not written to the
        /// file.
        /// </summary>
        [IgnoreDataMember]
        public Brush MarkColor 
        {
            // Builds a new SolidColorBrush from markColor on every read.
            get
            {
                return ConvertColor(markColor);
            }
            // Stores the brush's ARGB channels in markColor, then notifies so bindings re-read the
            // brush.
            set
            {
                markColor = ConvertColor(value);
                OnPropertyChanged("MarkColor");
            }
        }
        /// <summary>
        /// 标识图片名称，用于DataGrid显示
        /// Picks the grid icon from the first merged application resource dictionary by MarkType;
        /// unknown types use the instant icon.
        /// </summary>
        [IgnoreDataMember]
        public ImageSource SampleImage
        {
            // Needs Application.Current with at least one merged dictionary; a missing key gives
            // null, and the ImageSource read at the end then throws.
            get
            { 
                ImageBrush brush;
                if (MarkType == (int)EnumStatisticMarkDispType.VALUE)
                {
                    brush = (ImageBrush)Application.Current.Resources.MergedDictionaries[0]["lvrt_mark_instant"];
                }
                else if (MarkType == (int)EnumStatisticMarkDispType.AVERAGE)
                {
                    brush = (ImageBrush)Application.Current.Resources.MergedDictionaries[0]["lvrt_mark_average"];
                }
                else if (MarkType == (int)EnumStatisticMarkDispType.RATE)
                {
                    brush = (ImageBrush)Application.Current.Resources.MergedDictionaries[0]["lvrt_mark_rate"];
                }
                else // default
                {
                    brush = (ImageBrush)Application.Current.Resources.MergedDictionaries[0]["lvrt_mark_instant"];
                }
                return brush.ImageSource;
            }
        }

        #endregion

        /// <summary>
        /// Defaults: T 100, both offsets 10, scale from 10 to 90, No 0 and RefChNo -1.
        /// </summary>
        public StatisticMarkSetting()
        {
            No = 0;
            Name = "Name";
            RefChNo = -1;
            RefChNoStr = "";
            BaseTime = 0;
            MarkType = 0;
            T = 100;
            // Goes through the validating setter while deltaT2 is still 0; the value 10 passes
            // unchanged.
            this.DeltaT1 = 10;
            this.DeltaT2 = 10;
            ScaleMax = 90;
            ScaleMin = 10;
            markColor = new ColorValue(255, 255, 0, 0);
        }

        /// <summary>
        /// Reads the color back from the brush's string form, which for a SolidColorBrush is its
        /// color text such as "#FFFF0000"; a brush of another kind does not parse as a color.
        /// </summary>
        private static ColorValue ConvertColor(Brush brush)
        {
            ColorValue cv = new ColorValue();
            System.Windows.Media.Color c = (System.Windows.Media.Color)ColorConverter.ConvertFromString(brush.ToString());
            cv.A = c.A;
            cv.R = c.R;
            cv.G = c.G;
            cv.B = c.B;
            return cv;
        }

        private static Brush ConvertColor(ColorValue color)
        {
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(
                (byte)color.A, (byte)color.R, (byte)color.G, (byte)color.B));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public so that code setting the plain properties can raise the notification those
        /// properties lack; does nothing when there are no subscribers.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
