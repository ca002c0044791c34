/*
 * Runs TestModel over data files that DataFiles writes into a fresh folder. The tests check three
 * things: the ErrorCode that Open returns, how each opened file becomes a monitor group, and that
 * CloseDataFile writes the display setting and the LVRT setting next to the data file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviRix.BlockFile;
using MelviRix.Data.Core;
using MelviRix.Message;
using MelviRix.Monitor;
using Xunit;

namespace Monitor.Tests
{
    public class FileViewDataModelTests
    {
        [Fact]
        public void CloseDataFileWritesTheDisplayAndLvrtSettingsBesideTheFile()
        {
            // A new folder for each test means the .pts and .lvrt files read back below can only
            // have come from this model's close.
            string file = DataFiles.Write(DataFiles.NewFolder(), "Data-1-0001.ptf", Guid.NewGuid(), "1,2", "3,4");
            var model = new TestModel();
            Assert.Equal(ErrorCode.Success, model.Open(file));
            // The last argument, 5000, is read back as RatedP 5, which is the factor of 1000 that
            // the Submit test also shows.
            model.SetLVRTSetting("1P2W", new[] { "U" }, new string[0], new string[0], new[] { "E1" }, new[] { "FULL" },
                new List<int> { 0, 1, 2, 3, 4, 5 }, EnumValueType.Percent, 230, 230, 5000);

            model.CloseDataFile();

            // Each setting file takes the data file's path with its extension swapped, so
            // Data-1-0001.ptf gets Data-1-0001.pts and Data-1-0001.lvrt.
            Assert.True(new DisplaySetting(0, 0).Load(Path.ChangeExtension(file, ".pts")));
            Assert.True(BlockFileTool.ReadFileByExtName(Path.ChangeExtension(file, ".lvrt"), out LvrtSettingDataModel saved));
            Assert.True(saved.Is1P2W);
            Assert.Equal(5, saved.RatedP);
            Assert.True(saved.Compare(model.LvrtSetting));
        }

        [Fact]
        public void FilesBecomeMonitorGroupsNumberedByTheirNames()
        {
            string dir = DataFiles.NewFolder();
            Guid id = Guid.NewGuid();
            var model = new TestModel();

            // Both files are written with the same id.
            ErrorCode result = model.Open(DataFiles.Write(dir, "Data-2-0001.ptf", id, "1,2"), DataFiles.Write(dir, "Data.ptf", id, "1,2"));

            Assert.Equal(ErrorCode.Success, result);
            // Group numbers come from the file names: "Data-2-0001.ptf" gives 2 and the plain
            // "Data.ptf" gives 1, listed in the order the files were passed.
            Assert.Equal(new[] { 2, 1 }, model.GetMonitorGroups().Select(g => g.MonitorGroupNo));
            Assert.Equal("SN01", model.GetFileDeviceSerialNo());
            // Reopening the model's own CurrentFiles must succeed and keep that order.
            Assert.Equal(ErrorCode.Success, model.Open(model.CurrentFiles.ToArray()));
            Assert.Equal(new[] { "Data-2-0001.ptf", "Data.ptf" }, model.CurrentFiles.Select(Path.GetFileName));
        }

        [Fact]
        public void MissingFileAndUnknownExtensionFailToOpen()
        {
            string dir = DataFiles.NewFolder();
            string text = Path.Combine(dir, "Data.txt");
            File.WriteAllText(text, "");

            Assert.Equal(ErrorCode.FailedToOpenFile, new TestModel().Open(Path.Combine(dir, "Missing.ptf")));
            // A file that exists but is not a .ptf fails with ProviderReadFileFailed, not
            // FailedToOpenFile.
            Assert.Equal(ErrorCode.ProviderReadFileFailed, new TestModel().Open(text));
        }
    }
}
