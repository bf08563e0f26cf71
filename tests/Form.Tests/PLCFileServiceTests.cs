/*
 * Tests PLCFileService against PLC XML files in a temporary folder that is deleted after each
 * test. Resolve finds a named file below the folder of a project's link file. ReadAsPLCData maps
 * the XML onto PLCData, with PLCInfo elements in document order. SaveSelection marks which PLC
 * family and series hold a chosen model, so the next read reports them as selected.
 */
using System;
using System.IO;
using System.Linq;
using Eplan.EplApi.DataModel;
using Form.Model;
using Form.Services;
using Xunit;

namespace Form.Tests
{
    public class PLCFileServiceTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "plc-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ResolvesBelowTheProjectFolder_AndReadsTheFile()
        {
            // The file sits two folders below the link file's folder, in Line.edb/PLC, and Resolve
            // must still find it.
            string file = Path.Combine(_dir, "Line.edb", "PLC", "K1tb.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file,
                "<PLCData FunctionText=\"D:\\Macros\\S7.ema\" ManagingProject=\"Line.elk\">" +
                "<PLCInfo PLCName=\"S700\"><PLCSeriesInfo PLCSeriesName=\"S7-1500\">" +
                "<PLCMode PLCModeName=\"ET200SP_8DI\" PLCModeValue=\"6ES7131-6BF01-0BA0\" /></PLCSeriesInfo></PLCInfo>" +
                "<PLCInfo PLCName=\"S200\" /></PLCData>");
            var project = new Project { ProjectLinkFilePath = Path.Combine(_dir, "Line.elk") };

            string found = PLCFileService.Resolve(project, "K1tb.xml").AbsolutePath;
            Assert.Equal(file, found);
            // An absent file name or a null project gives a null AbsolutePath rather than an
            // exception.
            Assert.Null(PLCFileService.Resolve(project, "K2tb.xml").AbsolutePath);
            Assert.Null(PLCFileService.Resolve(null, "K1tb.xml").AbsolutePath);

            PLCData data = PLCFileService.ReadAsPLCData(found);
            Assert.Equal(@"D:\Macros\S7.ema", data.FunctionText);
            Assert.Equal("Line.elk", data.ManagingProject);
            Assert.Equal("6ES7131-6BF01-0BA0", data.PLCInfo1.PLCSeriesInfos[0].PLCModes[0].PLCModeValue);
            // The first two PLCInfo elements fill PLCInfo1 and PLCInfo2; with no third element,
            // PLCInfo3 stays null.
            Assert.Equal("S200", data.PLCInfo2.PLCName);
            Assert.Null(data.PLCInfo3);
        }

        [Fact]
        public void SaveSelection_MarksTheChosenModelsFamilyAndSeriesForTheNextRead()
        {
            string file = Path.Combine(_dir, "K1tb.xml");
            Directory.CreateDirectory(_dir);
            File.WriteAllText(file,
                "<PLCData><PLCInfo PLCName=\"S200\" PlcFlag=\"1\"><PLCSeriesInfo PLCSeriesName=\"S7-200\" PlcFlag=\"1\" /></PLCInfo>" +
                "<PLCInfo PLCName=\"S700\"><PLCSeriesInfo PLCSeriesName=\"S7-1200\" /><PLCSeriesInfo PLCSeriesName=\"S7-1500\">" +
                "<PLCMode PLCModeName=\"DI\" PLCModeValue=\"6ES7\" /></PLCSeriesInfo></PLCInfo></PLCData>");

            // Only family S700 holds model DI 6ES7, in series S7-1500. So that family and series
            // become selected, and the old PlcFlag on S200 and S7-200 is cleared.
            PLCFileService.SaveSelection(file, new PLCMode { PLCModeName = "DI", PLCModeValue = "6ES7" });

            PLCData data = PLCFileService.ReadAsPLCData(file);
            Assert.False(data.PLCInfo1.IsSelect);
            Assert.False(data.PLCInfo1.PLCSeriesInfos[0].IsSelect);
            Assert.True(data.PLCInfo2.IsSelect);
            Assert.Equal(new[] { false, true }, data.PLCInfo2.PLCSeriesInfos.Select(x => x.IsSelect));
        }
    }
}
