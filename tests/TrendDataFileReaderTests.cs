/*
 * Opens data files in the plain test format with TrendDataFileReader and checks what it serves
 * afterwards. This covers the provider's tags, numbers, times and samples and the device serial.
 * It also covers the missing-file case, which side-by-side display setting takes precedence, and
 * progress while every block loads. Each test writes its own file into a new folder, so no state
 * passes between tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using MelviRix.Data.Core;
using MelviRix.Monitor;
using Xunit;

namespace Monitor.Tests
{
    public class TrendDataFileReaderTests
    {
        [Fact]
        public void OpenedFileServesItsTagsTimesAndSamplesThroughBlockRequests()
        {
            // Three sample lines from origin 100 give NextNo 103 and DataNum 3. Data number 102 is
            // the third line, so channel index 1 (I1) reads 30 and the time is 2 × 0.1 s = 200 ms
            // past the start.
            string file = DataFiles.Write(DataFiles.NewFolder(), "Data.ptf", Guid.NewGuid(), "1,10", "2,20", "3,30");
            var reader = new TrendDataFileReader();

            Assert.True(reader.OpenDataFile(file));

            IDataProvider provider = reader.GetDataProvider();
            provider.GetChannel(1).GetData(102, out double value, out _, out _);
            provider.GetTime(102, out DateTime time);
            Assert.Equal(new[] { "U1", "I1" }, provider.Tags.Select(t => t.tagNo));
            Assert.Equal(new[] { 100L, 103L, 3L }, new[] { provider.OriginNo, provider.NextNo, provider.DataNum });
            Assert.Equal(30, value);
            Assert.Equal(new DateTime(2026, 1, 1, 0, 0, 0, 200), time);
            Assert.Equal("SN01", reader.DeviceSerialNo);
        }

        [Fact]
        public void MissingFileGivesNoProvider()
        {
            var reader = new TrendDataFileReader();

            // A failed open leaves the reader with no provider.
            Assert.False(reader.OpenDataFile(Path.Combine(DataFiles.NewFolder(), "Missing.ptf")));
            Assert.Null(reader.GetDataProvider());
        }

        [Fact]
        public void DisplaySettingBesideTheFileWinsOverTheFilesOwn()
        {
            string dir = DataFiles.NewFolder();
            string plain = DataFiles.Write(dir, "Plain.ptf", Guid.NewGuid(), "1,2");
            string kept = DataFiles.Write(dir, "Kept.ptf", Guid.NewGuid(), "1,2");
            var saved = new DisplaySetting(1, 1);
            saved.groups[0].groupName = "Saved";
            // Only the second file gets a .pts beside it. The first file falls back to a setting
            // whose first wave is channel 1.
            saved.Save(Path.ChangeExtension(kept, ".pts"));
            var plainReader = new TrendDataFileReader();
            var keptReader = new TrendDataFileReader();

            plainReader.OpenDataFile(plain);
            keptReader.OpenDataFile(kept);

            Assert.Equal(1, plainReader.GetDisplaySetting().groups[0].waves[0].logicalChNo);
            Assert.Equal("Saved", keptReader.GetDisplaySetting().groups[0].groupName);
        }

        [Fact]
        public void LoadingAllBlocksReportsProgressWithinTheFilesShare()
        {
            string file = DataFiles.Write(DataFiles.NewFolder(), "Data.ptf", Guid.NewGuid(), "1,10", "2,20");
            var reader = new TrendDataFileReader();
            reader.OpenDataFile(file);
            var work = new BackgroundWorker { WorkerReportsProgress = true };
            var reported = new List<int>();
            work.ProgressChanged += (sender, e) => reported.Add(e.ProgressPercentage);

            // Two sample lines give two progress reports, at 50 and at 100 percent.
            Assert.True(reader.LoadAllDataBlock(work, 1, 2));
            Assert.Equal(new[] { 50, 100 }, reported);
        }
    }
}
