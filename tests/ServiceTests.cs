using System;
using System.Collections.Generic;
using System.IO;
using LeService;
using Microsoft.Win32;
using Xunit;

namespace LService.Tests
{
    // Each test runs Service1's steps as runTest joins them, in the test assembly's folder, where the build puts
    // config.zip and the stand-ins; each starts from a freshly unpacked config/.
    public class ServiceTests : Service1
    {
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public ServiceTests()
        {
            Assert.True(unzipConfig());
        }

        static string Config(string file)
        {
            return Path.Combine(Folder, "config", file);
        }

        [Fact]
        public void AddStartupRegistersTheExeInTheRunKey()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            Assert.False(addStartup());

            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").Close();
            Assert.True(addStartup());
            Assert.Equal(Path.Combine(Folder, "LService.exe"),
                Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("LService"));
        }

        [Fact]
        public void UnzipConfigReplacesConfigAndFailsWithoutTheZip()
        {
            File.Delete(Config("DPRConfig.xml"));
            Assert.True(unzipConfig());
            Assert.True(File.Exists(Config("DPRConfig.xml")));

            File.Move(Path.Combine(Folder, "config.zip"), Path.Combine(Folder, "config.zip.away"));
            try
            {
                Assert.False(unzipConfig());
            }
            finally
            {
                File.Move(Path.Combine(Folder, "config.zip.away"), Path.Combine(Folder, "config.zip"));
            }
        }

        [Fact]
        public void InitTestResetsTheProgressFile()
        {
            string progress = Config("update/progressdata.ini");
            File.WriteAllText(progress, "[OTHER]\nvalue=9\n[INFO]\nvalue=57\ndlState=3\n");

            Assert.True(initTest());
            foreach (string key in new[] { "value", "dlState", "detectBeforeDL" })
            {
                string value = null;
                Assert.True(getIniValue(progress, "INFO", key, ref value));
                Assert.Equal("0", value);
            }
            string other = null;
            Assert.True(getIniValue(progress, "OTHER", "value", ref other));
            Assert.Equal("9", other);
        }

        [Fact]
        public void CheckDPRConfigMD5MatchesTheShippedPairOnly()
        {
            Assert.True(checkDPRConfigMD5());

            GC.Collect(); // getFileMD5 leaves closing the file to the finalizer
            GC.WaitForPendingFinalizers();
            File.AppendAllText(Config("DPRConfig.xml"), " ");
            Assert.False(checkDPRConfigMD5());
        }

        [Fact]
        public void GetSarCfgValByPcNameFindsTheProductByItsFirstFourCharacters()
        {
            string sar;
            Assert.True(getSarCfgValByPcName("21AHCTO1WW", out sar));
            Assert.Equal("1", sar);

            Assert.False(getSarCfgValByPcName("20XWCTO1WW", out sar));
            Assert.Null(sar);
        }

        [Fact]
        public void GetConfVersionListReadsTheWhitelist()
        {
            var versions = new List<string>();
            Assert.True(getConfVersionList(ref versions));
            Assert.Equal(new[] { "EC25.1001.02.01.03", "EC25.1001.02.01.05" }, versions);
        }

        [Fact]
        public void RunUpdateProcessRunsTheUpgradeTool()
        {
            Assert.True(runUpdateProcess());
            Assert.Contains("OneClickUpgrade ran", File.ReadAllText(Config("update/OneClickUpgrade.log")));
        }
    }
}
