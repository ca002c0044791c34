/*
 * Checks the rated-value arithmetic of LvrtSettingDataModel. Switching between 1P2W and
 * three-phase wiring converts line and phase voltage by √3 and recomputes the current from power.
 * GetRatedValue maps a tag's family to a voltage, current, power or fixed value, and rounds the
 * result to four places. The remaining tests cover which fields Submit, the legacy JSON reader,
 * Copy/Compare and the RatedUStr setter set, reset or keep.
 */
using System;
using System.Collections.Generic;
using MelviRix.Monitor;
using Xunit;

namespace Monitor.Tests
{
    public class LvrtSettingDataModelTests
    {
        [Fact]
        public void SwitchingTo1P2WKeepsPhaseVoltageAndRecomputesLineVoltageAndCurrent()
        {
            var model = new LvrtSettingDataModel { RatedP = 1, RatedU = 400 };

            // In 1P2W the 400 V line value turns into a phase value of 400/√3 ≈ 230.94, and RatedU
            // takes that same value. The current is 1000/230.94 ≈ 4.3301, with the power taken as
            // RatedP × 1000.
            model.Is1P2W = true;

            Assert.Equal(400 / Math.Sqrt(3), model.RatedPhaseU, 9);
            Assert.Equal(model.RatedPhaseU, model.RatedU);
            Assert.Equal(Math.Round(1000 / model.RatedU, 4), model.RatedI);
            // Switching to 1P2W also selects element E1 and clears the positive-sequence flag.
            Assert.True(model.IsElement_E1);
            Assert.False(model.IsPhase_Pos);
        }

        [Fact]
        public void SwitchingBackToThreePhaseRaisesLineVoltageAndSharesPowerOverThePhases()
        {
            var model = new LvrtSettingDataModel { RatedP = 3 };
            model.Is1P2W = true;
            model.RatedU = 230;

            // Going back to three-phase keeps the phase voltage at 230 and raises the line voltage
            // to 230·√3 ≈ 398.37. The 3000 of power is shared over three phases, so the current is
            // 3000/3/230 ≈ 4.3478.
            model.Is3V3A = true;

            Assert.Equal(230, model.RatedPhaseU);
            Assert.Equal(230 * Math.Sqrt(3), model.RatedU, 9);
            Assert.Equal(Math.Round(3000 / 3.0 / 230, 4), model.RatedI);
        }

        [Theory]
        [InlineData("U_1", 230.9401)]
        [InlineData("U1", 230.9401)]
        [InlineData("U_POS", 400)]
        [InlineData("Ur", 230.9401)]
        [InlineData("I_1", 1.4434)]
        [InlineData("IQ_NEG", 1.4434)]
        [InlineData("I1", 1.4434)]
        [InlineData("P_E1", 333.3333)]
        [InlineData("S_Sigma", 1000)]
        [InlineData("Q_ZERO", 1000)]
        [InlineData("PF_1", 1)]
        [InlineData("CH2", 1.4434)]
        [InlineData("CH3", 400)]
        [InlineData("CHx", 400)]
        [InlineData("F", 100)]
        public void RatedValueOfATagFollowsItsFamily(string tagNo, double expected)
        {
            // Defaults: 3P4W, 400 V line, 1 kVA, I1 on channel index 1.
            var model = new LvrtSettingDataModel();

            // Worked values: indexed voltages give 400/√3 = 230.9401 and U_POS gives the line
            // value 400. Currents give 1000/(√3·400) ≈ 1.4434, and P_E1 gives a third, 1000/3 =
            // 333.3333. S_Sigma and Q_ZERO give the full 1000. CH2 counts as current because I1
            // sits on index 1, while CH3 and CHx fall back to 400.
            Assert.True(model.GetRatedValue(tagNo, out double rated));
            Assert.Equal(expected, rated);
        }

        [Fact]
        public void RatedValueOfPowerIn1P2WIsWholeAndOfOtherValueTypesIsFixed()
        {
            var model = new LvrtSettingDataModel { Is1P2W = true };
            // With 1P2W wiring, P_E1 gets the whole 1000 instead of a third.
            model.GetRatedValue("P_E1", out double power);
            model.ValueType = EnumValueType.Percent;
            model.GetRatedValue("U_1", out double percent);
            model.ValueType = EnumValueType.PerUnit;
            // Percent and PerUnit give 100 and 1 whatever the tag.
            model.GetRatedValue("U_1", out double perUnit);

            Assert.Equal(1000, power);
            Assert.Equal(100, percent);
            Assert.Equal(1, perUnit);
        }

        [Fact]
        public void SubmitClearsEachGroupThenAppliesItsList()
        {
            var model = new LvrtSettingDataModel();

            // Each list clears its own flag group before setting the flags it names, so U and Q
            // end false. The six channel numbers go to U1, I1, U2, I2, U3 and I3 in that order.
            model.Submit(true, "3V3A", new[] { "P", "X" }, new string[0], new[] { "I" }, new[] { "Sigma" }, new[] { "HALF" },
                new List<int> { 10, 11, 12, 13, 14, 15 }, EnumValueType.Percent, 690, 398.4, 5000);

            Assert.True(model.Is3V3A && model.IsFunc_P && model.IsNorFunc_I && model.IsElement_Sigma && model.IsPeriod_Half && model.IsExtFunc);
            Assert.False(model.IsFunc_U || model.IsFunc_Q || model.IsPhase_Pos || model.IsPeriod_Full);
            Assert.Equal(new[] { 10, 11, 12, 13, 14, 15 }, new[] { model.U1Ch, model.I1Ch, model.U2Ch, model.I2Ch, model.U3Ch, model.I3Ch });
            Assert.Equal(5, model.RatedP);
            Assert.Equal(690, model.RatedU);
            Assert.Equal(398.4, model.RatedPhaseU);
            Assert.Equal(EnumValueType.Percent, model.ValueType);
        }

        [Theory]
        [InlineData(4, false, true, false)]
        [InlineData(3, true, false, false)]
        [InlineData(2, false, false, true)]
        public void LegacySettingGivesRatedValuesAndWiring(int wiring, bool is3V3A, bool is3P4W, bool is1P2W)
        {
            var model = new LvrtSettingDataModel();

            // Wiring 4 selects 3P4W, 3 selects 3V3A and 2 selects 1P2W. The phase voltage is
            // 690/√3 ≈ 398.37, except in 1P2W, where it equals the 690 line value.
            model.GetLvrtSetting("{\"MonitorSet\":{\"RatedPk\":20,\"RatedU\":690},\"ElementViewItems\":[{\"Wiring\":" + wiring + "}]}");

            Assert.Equal(20, model.RatedP);
            Assert.Equal(new[] { is3V3A, is3P4W, is1P2W }, new[] { model.Is3V3A, model.Is3P4W, model.Is1P2W });
            Assert.Equal(690, model.RatedU);
            Assert.Equal(is1P2W ? 690 : 690 / Math.Sqrt(3), model.RatedPhaseU, 9);
        }

        [Fact]
        public void LegacySettingThatIsNotJsonResetsTheRatedValues()
        {
            var model = new LvrtSettingDataModel { RatedP = 20, RatedU = 690 };

            // When the text cannot be parsed, the rated values go back to the defaults of 1 and
            // 400 rather than keeping 20 and 690.
            model.GetLvrtSetting("not json");

            Assert.Equal(1, model.RatedP);
            Assert.Equal(400, model.RatedU);
        }

        [Fact]
        public void CopyComparesEqualAndNullComparesUnequal()
        {
            var model = new LvrtSettingDataModel { Is3V3A = true, RatedP = 7, IsNorFunc_Q = true, I3Ch = 4 };
            LvrtSettingDataModel copy = null;

            // Copy fills the null reference with a new object. Clearing IsFunc_S on that copy is
            // enough to make Compare return false, which shows the flag starts out true.
            model.Copy(ref copy);

            Assert.True(model.Compare(copy));
            copy.IsFunc_S = false;
            Assert.False(model.Compare(copy));
            Assert.False(model.Compare(null));
        }

        [Fact]
        public void RatedVoltageTextThatIsNotANumberKeepsTheVoltage()
        {
            var model = new LvrtSettingDataModel { RatedU = 690 };

            // Text that is not a number is ignored, and RatedU stays at 690.
            model.RatedUStr = "abc";

            Assert.Equal(690, model.RatedU);
        }
    }
}
