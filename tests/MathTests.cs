/*
 * Checks how SetLvrtMathSetting on the model turns a wiring, quantities, sequences, elements,
 * windows, a channel list and a scale type into math tags. Each test compares the expected text of
 * those tags. The last test instead covers how an open data file's math setting is saved when it
 * is closed. The model is built fresh per test, and Expressions reduces each setting to one
 * comparable list of strings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Math;
using MelviRix.Monitor;
using Xunit;

namespace Monitor.Tests
{
    public class MathTests
    {
        /// <summary>
        /// Six channel entries; the expected expressions name them C1 to C6.
        /// </summary>
        private static readonly List<int> channels = new List<int> { 0, 1, 2, 3, 4, 5 };
        /// <summary>
        /// Empty list for the quantity or element groups a test leaves out.
        /// </summary>
        private static readonly string[] none = new string[0];

        /// <summary>
        /// Skips tags whose isInUse is false, and writes each remaining tag as "tagNo=expression
        /// [unit]" so one Assert.Equal checks names, formulas and units together.
        /// </summary>
        private static IEnumerable<string> Expressions(MathSetting setting)
        {
            return setting.Tags.Where(t => t.isInUse).Select(t => t.tagInfo.tagNo + "=" + t.expression + " [" + t.tagInfo.channelInfo.unit + "]");
        }

        [Fact]
        public void SinglePhaseInPercentIsScaledByPhaseVoltageAndWholePower()
        {
            var model = new TestModel();

            // With Percent, each quantity is divided by its rating and multiplied by 100: voltage
            // by the phase value 230, power by the whole 6900.
            model.SetLvrtMathSetting("1P2W", new[] { "U", "P" }, none, none, new[] { "E1" }, new[] { "FULL" },
                channels, EnumValueType.Percent, 400, 230, 6900);

            Assert.Equal(new[] { "U_FULL=U_FULL(C1,C2,C1,1) / 230 * 100 [%]", "P_FULL=P_FULL(C1,C2,C1,1) / 6900 * 100 [%]" },
                Expressions(model.MathSetting));
        }

        [Fact]
        public void ThreePhaseInPerUnitRatesPhasesByLineValuesAndElementsByTheirShare()
        {
            var model = new TestModel();

            // With PerUnit the unit is empty and nothing is multiplied by 100. The positive
            // sequence is rated by the line value 400. Element E2 is rated by its share 6900 / 3 =
            // 2300, and Sigma by all of 6900.
            model.SetLvrtMathSetting("3P4W", new[] { "U" }, new[] { "POS" }, new[] { "P" }, new[] { "E2", "Sigma" }, new[] { "HALF" },
                channels, EnumValueType.PerUnit, 400, 230, 6900);

            Assert.Equal(new[]
            {
                "U_HALF_POS=U_HALF_POS(C1,C3,C5,C2,C4,C6,C1,1) / 400 []",
                "P_HALF_E2=P_HALF_PHASE(C3,C4,C1,1) / 2300 []",
                "P_HALF_Sigma=P_HALF_TOTAL(C1,C2,C3,C4,C5,C6,C1,1) / 6900 []",
            }, Expressions(model.MathSetting));
        }

        [Fact]
        public void ThreeWireUsesDerivedPhaseVoltagesAndExtendedCopiesPostTheirSource()
        {
            var model = new TestModel();

            // For 3V3A, Ur, Us and Ut are derived from C1 and C3, and the sequence function reads
            // them as A1 to A3 instead of raw channels. With Actual there is no divisor and the
            // unit is V. In these cases isExtFunc gives a final 0.2 in place of 1 and adds a
            // POST_FULL copy over A4 and the T1 and T2 variables.
            model.SetLvrtMathSetting("3V3A", new[] { "U" }, new[] { "POS" }, none, none, new[] { "FULL" },
                channels, EnumValueType.Actual, isExtFunc: true);

            Assert.Equal(new[]
            {
                "Ur=C1-(C1+C3) / 3 [V]",
                "Us=C3-(C1+C3) / 3 [V]",
                "Ut=-(C1+C3) / 3 [V]",
                "U_FULL_POS=U_FULL_POS(A1,A2,A3,C2,C4,C6,A1,0.2) [V]",
                "U_FULL_POS_A=POST_FULL(A4,T1,T2) [V]",
            }, Expressions(model.MathSetting));
            // The copy takes the next index, 4, and the matching math channel number, and the
            // source tag before it keeps its own name.
            TagInfo copy = model.MathSetting.Tags[4].tagInfo;
            Assert.Equal(4, copy.index);
            Assert.Equal(TagConfig.MakeMathChNo(4), copy.channelInfo.no);
            Assert.Equal("U_FULL_POS", model.MathSetting.Tags[3].tagInfo.tagNo);
        }

        [Fact]
        public void NumbersInExpressionsKeepTheirPointUnderACommaCulture()
        {
            // The comma-decimal culture is set for this test only and restored in finally so later
            // tests format as before.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var model = new TestModel();

                model.SetLvrtMathSetting("1P2W", new[] { "U" }, none, none, new[] { "E1" }, new[] { "FULL" },
                    channels, EnumValueType.PerUnit, 400, 230.5, isExtFunc: true);

                // 230.5 must appear with a point even though the current culture writes a comma.
                Assert.Equal("U_FULL(C1,C2,C1,0.2) / 230.5", model.MathSetting.Tags[0].expression);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void VariablesTakeTheDataNumbersOfPresentMarks()
        {
            // Only a T1 mark exists, at data number 42, so T2 has no mark and takes -1.
            var setting = new DisplaySetting(1, 1);
            setting.AddMark(new DataMark { dataNo = 42, label = DataMarkHelper.MakeMarkParam("T1", invisibleInTrend: false, visibleInSpectrum: true), MarkNo = -1 });
            var model = new TestModel();
            model.Show(setting);

            model.UpdateVariableFromMark();

            Assert.Equal(new[] { "T1=42", "T2=-1" }, model.GetMathVariable().Select(v => v.Name + "=" + v.Value));
        }

        [Fact]
        public void CloseDataFileSavesTheMathSettingOnlyAfterMathRan()
        {
            // One sample line is enough to open the file; the math setting is looked for beside it
            // with the math extension.
            string file = DataFiles.Write(DataFiles.NewFolder(), "Data.ptf", System.Guid.NewGuid(), "1,2");
            string path = Path.ChangeExtension(file, "math");
            var model = new TestModel();
            Assert.Equal(MelviRix.Message.ErrorCode.Success, model.Open(file));
            model.SetLvrtMathSetting("1P2W", new[] { "U" }, none, none, new[] { "E1" }, new[] { "FULL" }, channels, EnumValueType.Actual);

            // mathExecuted is still false here, so closing writes nothing, and loading reports
            // false with a null setting.
            model.CloseDataFile();
            Assert.False(FileViewDataModel.LoadMathSetting(path, out MathSetting missing));
            Assert.Null(missing);

            // Once the flag is set, closing saves the setting, and it loads back with the same
            // tags and expressions.
            model.MathExecuted = true;
            model.CloseDataFile();
            Assert.True(FileViewDataModel.LoadMathSetting(path, out MathSetting loaded));
            Assert.Equal(Expressions(model.MathSetting), Expressions(loaded));
            Assert.Equal(model.MathSetting.Tags.Count, loaded.Tags.Count);
        }
    }
}
