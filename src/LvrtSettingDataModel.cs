/*
 * Holds the monitoring settings that a view binds to: the wiring type, the selected functions,
 * sequences, elements and periods, the value type, rated power and voltage, and six channel
 * indices. The wiring and voltage setters keep the line and phase voltages in step and raise
 * change notifications for every property derived from them. Auto-properties raise none, so
 * ChangeWiringType announces them. GetRatedValue maps a tag name to the rated value used for
 * scaling. GetLvrtSetting reads an older JSON layout, Submit applies values gathered as string
 * arrays, and Copy and Compare work over the same set of settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json;

namespace MelviRix.Monitor
{
    using Math = System.Math;

    /// <summary>
    /// Notifications are raised by string name, so each literal must match a property name exactly,
    /// including the spelling "IsThreePahse"; renaming a property without updating these strings
    /// silently stops the bound view from refreshing.
    /// </summary>
    public class LvrtSettingDataModel : INotifyPropertyChanged
    {
        #region 是否為第三代功能
        private bool isExtFunc;
        #endregion 是否為第三代功能

        #region 接線方式
        /// <summary>
        /// Backing field read directly by ImgWiring and GetRatedValue; the public WiringType setter
        /// is the path that also runs ChangeWiringType.
        /// </summary>
        private EnumWiringType wiringType;

        /// <summary>
        /// Radio-button style flag: assigning true selects 3P4W, and assigning false does nothing,
        /// since clearing is expected to come from another flag being set.
        /// </summary>
        public bool Is3P4W
        {
            get => wiringType == EnumWiringType.W_3P4W;
            set
            {
                if (value)
                {
                    WiringType = EnumWiringType.W_3P4W;
                    // Phase voltage is kept and line voltage is rebuilt from it, e.g. 230 V phase
                    // gives about 398.37 V line. This runs after the WiringType setter, which does
                    // not touch the voltages itself.
                    lineU = phaseU * Math.Sqrt(3);
                    OnPropertyChanged("ImgWiring");
                    OnPropertyChanged("IsThreePahse");
                    OnPropertyChanged("RatedU");
                    OnPropertyChanged("RatedUStr");
                    OnPropertyChanged("RatedPhaseUStr");
                    OnPropertyChanged("RatedPhaseU");
                    OnPropertyChanged("RatedI");
                }
            }
        }

        public bool Is3V3A
        {
            get => wiringType == EnumWiringType.W_3V3A;
            set
            {
                if (value)
                {
                    WiringType = EnumWiringType.W_3V3A;
                    // Same rule as 3P4W: line voltage is phase voltage times √3.
                    lineU = phaseU * Math.Sqrt(3);
                    OnPropertyChanged("ImgWiring");
                    OnPropertyChanged("IsThreePahse");
                    OnPropertyChanged("RatedU");
                    OnPropertyChanged("RatedUStr");
                    OnPropertyChanged("RatedPhaseUStr");
                    OnPropertyChanged("RatedPhaseU");
                    OnPropertyChanged("RatedI");
                }
            }
        }

        public bool Is1P2W
        {
            get => wiringType == EnumWiringType.W_1P2W;
            set
            {
                if (value)
                {
                    WiringType = EnumWiringType.W_1P2W;
                    // Single-phase wiring has no separate line voltage, so both values become
                    // equal, e.g. 230 and 230.
                    lineU = phaseU;
                    OnPropertyChanged("ImgWiring");
                    OnPropertyChanged("IsThreePahse");
                    OnPropertyChanged("RatedU");
                    OnPropertyChanged("RatedUStr");
                    OnPropertyChanged("RatedPhaseUStr");
                    OnPropertyChanged("RatedPhaseU");
                    OnPropertyChanged("RatedI");
                }
            }
        }

        public string ImgWiring
        {
            get
            {
                // Images are looked up under Lvrt\WiringImages beside the executable, not relative
                // to the working directory.
                var wiringPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lvrt\\WiringImages");
                // Characters 2 to 5 of the enum name are taken, so W_3P4W becomes 3P4W.png; an
                // enum name shorter than six characters would make Substring throw.
                var wiringName = $"{wiringType.ToString().Substring(2, 4)}.png";
                return Path.Combine(wiringPath, wiringName);
            }
        }

        public bool IsThreePahse => Is3P4W || Is3V3A;

        public EnumWiringType WiringType
        {
            get => wiringType;
            // Setting this alone does not recompute the voltages; only the Is3P4W, Is3V3A and
            // Is1P2W setters and the voltage setters do that.
            set
            {
                wiringType = value;
                // Runs after the field is updated, so the Is1P2W check inside ChangeWiringType
                // sees the new wiring.
                ChangeWiringType();
                OnPropertyChanged("WiringType");
                OnPropertyChanged("Is3P4W");
                OnPropertyChanged("Is3V3A");
                OnPropertyChanged("Is1P2W");
                OnPropertyChanged("ImgWiring");
                OnPropertyChanged("IsThreePahse");
            }
        }

        #endregion 接線方式

        #region 功能

        public bool IsExtFunc
        {
            get => isExtFunc;
            set
            {
                isExtFunc = value;
                OnPropertyChanged("IsExtFunc");
            }
        }

        /// <summary>
        /// These selection flags, and the ones down to the period flags, are plain auto-properties
        /// that raise no notification when set; views learn of changes through ChangeWiringType.
        /// </summary>
        public bool IsFunc_P { get; set; }
        public bool IsFunc_Q { get; set; }
        public bool IsFunc_U { get; set; }
        public bool IsFunc_IP { get; set; }
        public bool IsFunc_IQ { get; set; }
        public bool IsFunc_PF { get; set; }
        public bool IsFunc_S { get; set; }

        #endregion 功能

        #region 序

        public bool IsPhase_Pos { get; set; }
        public bool IsPhase_Neg { get; set; }
        public bool IsPhase_Zero { get; set; }

        #endregion 序

        #region Element

        public bool IsElement_E1 { get; set; }
        public bool IsElement_E2 { get; set; }
        public bool IsElement_E3 { get; set; }
        public bool IsElement_Sigma { get; set; }

        #endregion Element

        #region 正常區間功能

        public bool IsNorFunc_P { get; set; }
        public bool IsNorFunc_Q { get; set; }
        public bool IsNorFunc_U { get; set; }
        public bool IsNorFunc_I { get; set; }
        public bool IsNorFunc_PF { get; set; }
        public bool IsNorFunc_S { get; set; }

        #endregion 正常區間功能

        #region 週期

        public bool IsPeriod_Full { get; set; }
        public bool IsPeriod_Half { get; set; }

        #endregion 週期

        #region 數值類型

        private EnumValueType valueType;

        public EnumValueType ValueType
        {
            get => valueType;
            set
            {
                valueType = value;
                OnPropertyChanged("ValueType");
                OnPropertyChanged("IsActual");
                OnPropertyChanged("IsPercent");
                OnPropertyChanged("IsPerUnit");
            }
        }

        /// <summary>
        /// Setting true writes the field directly instead of going through ValueType; setting false
        /// leaves the value as it was but still raises both notifications.
        /// </summary>
        public bool IsActual
        {
            get => ValueType == EnumValueType.Actual;
            set
            {
                if (value)
                {
                    this.valueType = EnumValueType.Actual;
                }

                OnPropertyChanged("IsActual");
                OnPropertyChanged("ValueType");
            }
        }

        public bool IsPercent
        {
            get => ValueType == EnumValueType.Percent;
            set
            {
                if (value)
                {
                    this.valueType = EnumValueType.Percent;
                }

                OnPropertyChanged("IsPercent");
                OnPropertyChanged("ValueType");
            }
        }

        public bool IsPerUnit
        {
            get => ValueType == EnumValueType.PerUnit;
            set
            {
                if (value)
                {
                    this.valueType = EnumValueType.PerUnit;
                }

                OnPropertyChanged("IsPerUnit");
                OnPropertyChanged("ValueType");
            }
        }

        #endregion 數值類型

        #region 電壓/電流/功率

        /// <summary>
        /// Backing values for the linked voltage pair and rated power; the constructor replaces the
        /// power default with 1 and re-derives phaseU from a 400 V line voltage.
        /// </summary>
        private double lineU = 400;
        private double phaseU = 230;
        private double ratedP = 69;

        /// <summary>
        /// Line voltage; the phase voltage is derived from it using the current wiring, e.g. 400 V
        /// on three-phase wiring gives 400 / √3 ≈ 230.9401 V.
        /// </summary>
        public double RatedU
        {
            get => lineU;
            set
            {
                lineU = value;
                if (WiringType == EnumWiringType.W_1P2W)
                {
                    phaseU = lineU;
                }
                else
                {
                    phaseU = lineU / Math.Sqrt(3);
                }

                OnPropertyChanged("RatedU");
                OnPropertyChanged("RatedPhaseU");
                OnPropertyChanged("RatedUStr");
                OnPropertyChanged("RatedPhaseUStr");
                OnPropertyChanged("RatedI");
            }
        }

        /// <summary>
        /// Inverse of RatedU: here the phase voltage is given and the line voltage is derived from
        /// it.
        /// </summary>
        public double RatedPhaseU
        {
            get => phaseU;
            set
            {
                phaseU = value;
                if (WiringType == EnumWiringType.W_1P2W)
                {
                    lineU = phaseU;
                }
                else
                {
                    lineU = phaseU * Math.Sqrt(3);
                }

                OnPropertyChanged("RatedU");
                OnPropertyChanged("RatedPhaseU");
                OnPropertyChanged("RatedUStr");
                OnPropertyChanged("RatedPhaseUStr");
                OnPropertyChanged("RatedI");
            }
        }

        public string RatedUStr
        {
            // Shown rounded to four decimals, while the stored value keeps full precision.
            get => Math.Round(lineU, 4).ToString();
            set
            {
                // Text that does not parse with the current culture leaves both voltages
                // unchanged, but the notifications below still fire, so a bound text box is reset
                // to the last valid value.
                if (double.TryParse(value, out var tempValue))
                {
                    lineU = tempValue;
                    if (WiringType == EnumWiringType.W_1P2W)
                    {
                        phaseU = lineU;
                    }
                    else
                    {
                        phaseU = lineU / Math.Sqrt(3);
                    }
                }

                OnPropertyChanged("RatedU");
                OnPropertyChanged("RatedPhaseU");
                OnPropertyChanged("RatedUStr");
                OnPropertyChanged("RatedPhaseUStr");
                OnPropertyChanged("RatedI");
            }
        }

        public string RatedPhaseUStr
        {
            get => Math.Round(phaseU, 4).ToString();
            set
            {
                // Same parse and reset behaviour as RatedUStr, with phase voltage as the input.
                if (double.TryParse(value, out var tempValue))
                {
                    phaseU = tempValue;
                    if (WiringType == EnumWiringType.W_1P2W)
                    {
                        lineU = phaseU;
                    }
                    else
                    {
                        lineU = phaseU * Math.Sqrt(3);
                    }
                }

                OnPropertyChanged("RatedU");
                OnPropertyChanged("RatedPhaseU");
                OnPropertyChanged("RatedUStr");
                OnPropertyChanged("RatedPhaseUStr");
                OnPropertyChanged("RatedI");
            }
        }

        /// <summary>额定功率 (kVA)</summary>
        public double RatedP
        {
            get => ratedP;
            set
            {
                // Only RatedI really depends on power; the voltage notifications also let Submit's
                // direct field writes reach the view.
                ratedP = value;
                OnPropertyChanged("RatedU");
                OnPropertyChanged("RatedPhaseU");
                OnPropertyChanged("RatedUStr");
                OnPropertyChanged("RatedPhaseUStr");
                OnPropertyChanged("RatedI");
            }
        }

        /// <summary>額定電流 (A)</summary>
        public double RatedI
        {
            get
            {
                // Single-phase divides total power by line voltage; three-phase splits power over
                // three phases at phase voltage. Example: 1 kVA at 400 V line is 1000 / 3 /
                // 230.9401 ≈ 1.4434 A, and at 230 V single-phase it is 4.3478 A. A zero voltage
                // yields Infinity because this is double division.
                double ratedI = 0;
                if (WiringType == EnumWiringType.W_1P2W)
                {
                    ratedI = Math.Round(RatedP * 1000 / RatedU, 4);
                }
                else
                {
                    ratedI = Math.Round(RatedP * 1000 / 3 / RatedPhaseU, 4);
                }

                return ratedI;
            }
        }

        #endregion 電壓/

        #region 通道

        /// <summary>
        /// Zero-based channel indices matching the values in ChList; GetRatedValue uses the current
        /// ones to tell current channels from voltage channels.
        /// </summary>
        public int U1Ch { get; set; }
        public int U2Ch { get; set; }
        public int U3Ch { get; set; }
        public int I1Ch { get; set; }
        public int I2Ch { get; set; }
        public int I3Ch { get; set; }

        #endregion 通道

        public LvrtSettingDataModel()
        {
            // Power is set before voltage. RatedU derives phaseU from the enum's default wiring,
            // since WiringType is only set on the next line, and that setter does not recompute
            // the voltages.
            RatedP = 1;
            RatedU = 400;
            // Default channel layout interleaves voltage and current: U1=0, I1=1, U2=2, I2=3,
            // U3=4, I3=5.
            WiringType = EnumWiringType.W_3P4W;
            IsFunc_P = true;
            IsFunc_Q = true;
            IsFunc_U = true;
            IsFunc_IP = true;
            IsFunc_IQ = true;
            IsFunc_PF = true;
            IsFunc_S = true;
            IsPhase_Pos = true;
            IsPhase_Neg = false;
            IsPhase_Zero = false;
            IsElement_E1 = false;
            IsElement_E2 = false;
            IsElement_E3 = false;
            IsPeriod_Full = true;
            IsPeriod_Half = false;
            ValueType = EnumValueType.Actual;
            U1Ch = 0;
            I1Ch = 1;
            U2Ch = 2;
            I2Ch = 3;
            U3Ch = 4;
            I3Ch = 5;
        }

        /// <summary>
        /// 取得設定參數(舊版存檔轉換)
        /// </summary>
        /// <param name="json"></param>
        public void GetLvrtSetting(string json)
        {
            try
            {
                // Reads settings saved in the older layout: MonitorSet.RatedPk, MonitorSet.RatedU,
                // and ElementViewItems[0].Wiring, where 4 means 3P4W, 3 means 3V3A, and anything
                // else means 1P2W. RatedU is set after the wiring, so phase voltage is derived
                // from the loaded wiring.
                dynamic lvrtSettingObject = JsonConvert.DeserializeObject(json);
                // Fields are read through dynamic, so a missing or wrongly typed field fails only
                // at use and lands in the catch.
                var monitorSet = lvrtSettingObject.MonitorSet;

                dynamic elementViewItems = lvrtSettingObject.ElementViewItems;
                RatedP = (double)monitorSet.RatedPk;
                if (elementViewItems[0].Wiring == 4)
                {
                    WiringType = EnumWiringType.W_3P4W;
                }
                else if (elementViewItems[0].Wiring == 3)
                {
                    WiringType = EnumWiringType.W_3V3A;
                }
                else
                {
                    WiringType = EnumWiringType.W_1P2W;
                }
                // This assignment has to follow the wiring: with wiring 3 and RatedU 400 the phase
                // voltage becomes about 230.94, but with wiring 1 it becomes 400.
                RatedU = (double)monitorSet.RatedU;
            }
            catch
            {
                // Any failure resets only power and voltage; a wiring type already applied before
                // the failure is kept.
                RatedP = 1;
                RatedU = 400;
            }
        }

        /// <summary>
        /// 取得額定值
        /// </summary>
        /// <param name="tagNo"></param>
        /// <param name="ratedValue"></param>
        /// <returns></returns>
        public bool GetRatedValue(string tagNo, out double ratedValue)
        {
            if (valueType == EnumValueType.Actual)
            {
                // tagNo must not be null. Voltage tags are either "U_…" or exactly two characters
                // starting with U, e.g. "U1". Sequence tags such as "U_POS" use the line voltage;
                // every other voltage tag uses the phase voltage.
                if (((tagNo.Length > 2) && tagNo.Substring(0, 2).Equals("U_")) || ((tagNo.Length == 2) && tagNo.Substring(0, 1).Equals("U")))
                {
                    if (tagNo.EndsWith("POS") || tagNo.EndsWith("NEG") || tagNo.EndsWith("ZERO"))
                    {
                        ratedValue = RatedU;
                    }
                    else
                    {
                        ratedValue = RatedPhaseU;
                    }
                }
                else if ((tagNo.Length >= 2) && (tagNo.Substring(0, 2).Equals("Ur") || tagNo.Substring(0, 2).Equals("Us") || tagNo.Substring(0, 2).Equals("Ut")))
                {
                    // Always line voltage / √3, whatever the wiring, so on 1P2W this differs from
                    // RatedPhaseU; e.g. 400 gives 230.9401.
                    ratedValue = Math.Round(RatedU / Math.Sqrt(3), 4);
                }
                else if ((tagNo.Length >= 3) && (tagNo.Substring(0, 2).Equals("I_") || tagNo.Substring(0, 3).Equals("IP_") || tagNo.Substring(0, 3).Equals("IQ_")))
                {
                    ratedValue = RatedI;
                }
                else if ((tagNo.Length == 2) && tagNo.Substring(0, 1).Equals("I"))
                {
                    ratedValue = RatedI;
                }
                else if ((tagNo.Length > 2) && (tagNo.Substring(0, 2).Equals("P_") || tagNo.Substring(0, 2).Equals("Q_") || tagNo.Substring(0, 2).Equals("S_")))
                {
                    // Sequence quantities, the Sigma total and any single-phase tag use full power
                    // in W or VA (1 kVA → 1000); other three-phase tags use the per-phase share (1
                    // kVA → 333.3333).
                    if (tagNo.EndsWith("POS") || tagNo.EndsWith("NEG") || tagNo.EndsWith("ZERO") || tagNo.EndsWith("Sigma") || wiringType == EnumWiringType.W_1P2W)
                    {
                        ratedValue = ratedP * 1000;
                    }
                    else
                    {
                        ratedValue = ratedP * 1000 / 3;
                    }
                }
                else if ((tagNo.Length > 3) && tagNo.Substring(0, 3).Equals("PF_"))
                {
                    ratedValue = 1;
                }
                else if ((tagNo.Length > 2) && tagNo.Substring(0, 2).Equals("CH"))
                {
                    // "CH3" parses to 3 and becomes index 2, which is U2Ch by default and gets
                    // RatedU, while "CH2" becomes index 1, I1Ch, and gets RatedI. A non-numeric
                    // suffix or CH0 also gets RatedU.
                    if (int.TryParse(tagNo.Replace("CH", ""), out int chNo) && chNo > 0)
                    {
                        var chIndex = chNo - 1;
                        if (chIndex == I1Ch || chIndex == I2Ch || chIndex == I3Ch)
                        {
                            ratedValue = RatedI;
                        }
                        else
                        {
                            ratedValue = RatedU;
                        }
                    }
                    else
                    {
                        ratedValue = RatedU;
                    }
                }
                else
                {
                    // Unrecognised tags in Actual mode scale against 100.
                    ratedValue = 100;
                }
            }
            else if (valueType == EnumValueType.Percent)
            {
                ratedValue = 100;
            }
            else
            {
                ratedValue = 1;
            }

            ratedValue = Math.Round(ratedValue, 4);
            // The result is always true; callers cannot use it to detect an unknown tag.
            return true;
        }

        /// <summary>
        /// 複製屬性值
        /// </summary>
        /// <param name="target"></param>
        public void Copy(ref LvrtSettingDataModel target)
        {
            // Passed by ref so that a null target can be replaced with a new instance the caller
            // receives.
            if (target == null)
            {
                target = new LvrtSettingDataModel();
            }

            target.IsExtFunc = this.IsExtFunc;
            // Wiring is copied before the flags because its setter may force element, sequence and
            // normal-range flags for 1P2W; the lines below then overwrite those with the source's
            // flags.
            target.WiringType = this.WiringType;
            target.IsFunc_P = this.IsFunc_P;
            target.IsFunc_Q = this.IsFunc_Q;
            target.IsFunc_U = this.IsFunc_U;
            target.IsFunc_IP = this.IsFunc_IP;
            target.IsFunc_IQ = this.IsFunc_IQ;
            target.IsFunc_PF = this.IsFunc_PF;
            target.IsFunc_S = this.IsFunc_S;
            target.IsPhase_Pos = this.IsPhase_Pos;
            target.IsPhase_Neg = this.IsPhase_Neg;
            target.IsPhase_Zero = this.IsPhase_Zero;
            target.IsElement_Sigma = this.IsElement_Sigma;
            target.IsElement_E1 = this.IsElement_E1;
            target.IsElement_E2 = this.IsElement_E2;
            target.IsElement_E3 = this.IsElement_E3;
            target.IsNorFunc_P = this.IsNorFunc_P;
            target.IsNorFunc_Q = this.IsNorFunc_Q;
            target.IsNorFunc_U = this.IsNorFunc_U;
            target.IsNorFunc_I = this.IsNorFunc_I;
            target.IsNorFunc_PF = this.IsNorFunc_PF;
            target.IsNorFunc_S = this.IsNorFunc_S;
            target.IsPeriod_Full = this.IsPeriod_Full;
            target.IsPeriod_Half = this.IsPeriod_Half;
            target.ValueType = this.valueType;
            target.U1Ch = this.U1Ch;
            target.U2Ch = this.U2Ch;
            target.U3Ch = this.U3Ch;
            target.I1Ch = this.I1Ch;
            target.I2Ch = this.I2Ch;
            target.I3Ch = this.I3Ch;
            // Power first, then line voltage, which derives phase voltage from the wiring copied
            // above, and then phase voltage, which is applied last and derives the target's line
            // voltage from it. Only the source's phase voltage therefore survives unchanged.
            target.RatedP = this.RatedP;
            target.RatedU = this.RatedU;
            target.RatedPhaseU = this.RatedPhaseU;
        }

        /// <summary>
        /// 設定監視參數
        /// </summary>
        /// <param name="isExt">第三代功能</param>
        /// <param name="wiring">接線方式</param>
        /// <param name="funcs">功能</param>
        /// <param name="phases">序</param>
        /// <param name="norfuncs">正常區間功能</param>
        /// <param name="elements">Element</param>
        /// <param name="periods">週期</param>
        /// <param name="chNoList">電壓電流通道</param>
        /// <param name="valueType">數值類型</param>
        /// <param name="ratedU">額定電壓</param>
        /// <param name="ratedPhaseU">額定相電壓</param>
        /// <param name="ratedP">額定功率(kVA)</param>
        public void Submit(bool isExt, string wiring, string[] funcs, string[] phases, string[] norfuncs, string[] elements, string[] periods, List<int> chNoList, EnumValueType valueType, double ratedU, double ratedPhaseU, double ratedP)
        {
            // A wiring string other than these three leaves the current wiring in place. Wiring is
            // applied before the flag lists so that the lists override what ChangeWiringType
            // forced.
            if (wiring == "1P2W")
            {
                WiringType = EnumWiringType.W_1P2W;
            }
            else if (wiring == "3P4W")
            {
                WiringType = EnumWiringType.W_3P4W;
            }
            else if (wiring == "3V3A")
            {
                WiringType = EnumWiringType.W_3V3A;
            }

            // Each group is cleared and then rebuilt from its array, so an empty array clears the
            // group, unknown names are ignored and duplicates have no extra effect; the arrays
            // must not be null.
            IsFunc_U = false;
            IsFunc_IP = false;
            IsFunc_IQ = false;
            IsFunc_P = false;
            IsFunc_Q = false;
            IsFunc_S = false;
            IsFunc_PF = false;
            foreach (var func in funcs)
            {
                switch (func)
                {
                    case "U":
                        IsFunc_U = true;
                        break;
                    case "IP":
                        IsFunc_IP = true;
                        break;
                    case "IQ":
                        IsFunc_IQ = true;
                        break;
                    case "P":
                        IsFunc_P = true;
                        break;
                    case "Q":
                        IsFunc_Q = true;
                        break;
                    case "S":
                        IsFunc_S = true;
                        break;
                    case "PF":
                        IsFunc_PF = true;
                        break;
                    default:
                        break;
                }
            }

            IsPhase_Pos = false;
            IsPhase_Neg = false;
            IsPhase_Zero = false;
            foreach (var phase in phases)
            {
                switch (phase)
                {
                    case "POS":
                        IsPhase_Pos = true;
                        break;
                    case "NEG":
                        IsPhase_Neg = true;
                        break;
                    case "ZERO":
                        IsPhase_Zero = true;
                        break;
                    default:
                        break;
                }
            }

            IsNorFunc_U = false;
            IsNorFunc_I = false;
            IsNorFunc_P = false;
            IsNorFunc_Q = false;
            IsNorFunc_S = false;
            IsNorFunc_PF = false;
            foreach (var norfunc in norfuncs)
            {
                switch (norfunc)
                {
                    case "U":
                        IsNorFunc_U = true;
                        break;
                    case "I":
                        IsNorFunc_I = true;
                        break;
                    case "P":
                        IsNorFunc_P = true;
                        break;
                    case "Q":
                        IsNorFunc_Q = true;
                        break;
                    case "S":
                        IsNorFunc_S = true;
                        break;
                    case "PF":
                        IsNorFunc_PF = true;
                        break;
                    default:
                        break;
                }
            }

            IsElement_Sigma = false;
            IsElement_E1 = false;
            IsElement_E2 = false;
            IsElement_E3 = false;
            foreach (var element in elements)
            {
                switch (element)
                {
                    case "Sigma":
                        IsElement_Sigma = true;
                        break;
                    case "E1":
                        IsElement_E1 = true;
                        break;
                    case "E2":
                        IsElement_E2 = true;
                        break;
                    case "E3":
                        IsElement_E3 = true;
                        break;
                    default:
                        break;
                }
            }

            IsPeriod_Full = false;
            IsPeriod_Half = false;
            foreach (var period in periods)
            {
                // Any entry other than "FULL" selects the half period, so two entries of which one
                // is "FULL" set both flags.
                if (period == "FULL")
                {
                    IsPeriod_Full = true;
                }
                else
                {
                    IsPeriod_Half = true;
                }
            }

            // chNoList needs at least six entries in the order U1, I1, U2, I2, U3, I3; fewer
            // throws ArgumentOutOfRangeException.
            U1Ch = chNoList[0];
            I1Ch = chNoList[1];
            U2Ch = chNoList[2];
            I2Ch = chNoList[3];
            U3Ch = chNoList[4];
            I3Ch = chNoList[5];
            this.ValueType = valueType;
            // Both voltages are written to the fields without deriving one from the other, so the
            // caller's pair is kept as given even if it is not in the √3 or 1:1 ratio.
            this.lineU = ratedU;
            this.phaseU = ratedPhaseU;
            // The incoming power is divided by 1000 before storage, e.g. 69000 becomes 69. Its
            // setter also raises the voltage notifications that the direct field writes above
            // skipped.
            RatedP = ratedP / 1000;
            IsExtFunc = isExt;
        }

        /// <summary>
        /// 改變接線方式
        /// </summary>
        public void ChangeWiringType()
        {
            // Single-phase wiring keeps element E1 only and clears every sequence and normal-range
            // selection; other wirings leave the flags untouched.
            if (Is1P2W)
            {
                this.IsElement_E1 = true;
                this.IsElement_E2 = false;
                this.IsElement_E3 = false;
                this.IsElement_Sigma = false;
                this.IsPhase_Neg = false;
                this.IsPhase_Pos = false;
                this.IsPhase_Zero = false;
                this.IsNorFunc_U = false;
                this.IsNorFunc_I = false;
                this.IsNorFunc_P = false;
                this.IsNorFunc_Q = false;
                this.IsNorFunc_S = false;
                this.IsNorFunc_PF = false;
            }

            // Raised for every wiring change because the auto-properties do not notify on their
            // own.
            OnPropertyChanged("IsElement_E1");
            OnPropertyChanged("IsElement_E2");
            OnPropertyChanged("IsElement_E3");
            OnPropertyChanged("IsElement_Sigma");
            OnPropertyChanged("IsPhase_Neg");
            OnPropertyChanged("IsPhase_Pos");
            OnPropertyChanged("IsPhase_Zero");
            OnPropertyChanged("IsNorFunc_U");
            OnPropertyChanged("IsNorFunc_I");
            OnPropertyChanged("IsNorFunc_P");
            OnPropertyChanged("IsNorFunc_Q");
            OnPropertyChanged("IsNorFunc_S");
            OnPropertyChanged("IsNorFunc_PF");
        }

        /// <summary>
        /// 比較是否一致
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool Compare(LvrtSettingDataModel target)
        {
            // A null target compares as unequal.
            var result = false;
            if (target != null)
            {
                // Uses the same settings Copy writes. Voltages and power are compared with exact
                // double equality, so values that differ only by rounding from the √3 conversion
                // count as different.
                result = target.IsExtFunc == this.IsExtFunc
                       && target.WiringType == this.WiringType
                       && target.IsFunc_P == this.IsFunc_P
                       && target.IsFunc_Q == this.IsFunc_Q
                       && target.IsFunc_U == this.IsFunc_U
                       && target.IsFunc_IP == this.IsFunc_IP
                       && target.IsFunc_IQ == this.IsFunc_IQ
                       && target.IsFunc_PF == this.IsFunc_PF
                       && target.IsFunc_S == this.IsFunc_S
                       && target.IsPhase_Pos == this.IsPhase_Pos
                       && target.IsPhase_Neg == this.IsPhase_Neg
                       && target.IsPhase_Zero == this.IsPhase_Zero
                       && target.IsElement_Sigma == this.IsElement_Sigma
                       && target.IsElement_E1 == this.IsElement_E1
                       && target.IsElement_E2 == this.IsElement_E2
                       && target.IsElement_E3 == this.IsElement_E3
                       && target.IsNorFunc_P == this.IsNorFunc_P
                       && target.IsNorFunc_Q == this.IsNorFunc_Q
                       && target.IsNorFunc_U == this.IsNorFunc_U
                       && target.IsNorFunc_I == this.IsNorFunc_I
                       && target.IsNorFunc_PF == this.IsNorFunc_PF
                       && target.IsNorFunc_S == this.IsNorFunc_S
                       && target.IsPeriod_Full == this.IsPeriod_Full
                       && target.IsPeriod_Half == this.IsPeriod_Half
                       && target.ValueType == this.valueType
                       && target.U1Ch == this.U1Ch
                       && target.U2Ch == this.U2Ch
                       && target.U3Ch == this.U3Ch
                       && target.I1Ch == this.I1Ch
                       && target.I2Ch == this.I2Ch
                       && target.I3Ch == this.I3Ch
                       && target.RatedP == this.RatedP
                       && target.RatedU == this.RatedU
                       && target.RatedPhaseU == this.RatedPhaseU;
            }

            return result;
        }

        /// <summary>
        /// Display label and bound value for a combo box entry; Value is left untyped so one item
        /// type can serve any list.
        /// </summary>
        public class ComboBoxDataItem
        {
            public string Name { get; set; }
            public object Value { get; set; }

            public ComboBoxDataItem(string name, object value)
            {
                this.Name = name;
                this.Value = value;
            }
        }

        /// <summary>
        /// Static and shared by all instances. Each "CHn" label maps to the zero-based index n − 1,
        /// the same conversion GetRatedValue applies to "CHn" tags.
        /// </summary>
        public static ObservableCollection<ComboBoxDataItem> ChList = new ObservableCollection<ComboBoxDataItem>()
        {
            new ComboBoxDataItem("CH1", 0),
            new ComboBoxDataItem("CH2", 1),
            new ComboBoxDataItem("CH3", 2),
            new ComboBoxDataItem("CH4", 3),
            new ComboBoxDataItem("CH5", 4),
            new ComboBoxDataItem("CH6", 5),
        };

        #region [INotifyPropertyChanged]

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            // Without subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion [INotifyPropertyChanged]
    }
}
