using System;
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

            model.Is1P2W = true;

            Assert.Equal(400 / Math.Sqrt(3), model.RatedPhaseU, 9);
            Assert.Equal(model.RatedPhaseU, model.RatedU);
            Assert.Equal(Math.Round(1000 / model.RatedU, 4), model.RatedI);
        }
    }
}
