/*
 * Tests Service1's steps one at a time by deriving from it, which gives access to its protected
 * members. The static constructor sets the registry folder and PATH once, before any test touches
 * them. The instance constructor unpacks config.zip again for each test, so files one test changes
 * do not carry into the next. Each test then shapes what the code reads: Wmi writes the instances
 * the WMI searcher returns, and environment variables describe the ports and the SIM state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LeService;
using Microsoft.Win32;
using Xunit;

namespace LService.Tests
{
    // Each test runs Service1's steps as runTest joins them, in the test assembly's folder, where the build puts
    // config.zip and the stand-ins; each starts from a freshly unpacked config/. Mono's registry is a new folder,
    // stubs/ (powershell.exe) comes first on PATH, and the environment describes the modem and the machine.
    public class ServiceTests : Service1
    {
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        static ServiceTests()
        {
            // A new GUID folder per run keeps registry writes away from other runs and from the
            // real registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            // The path is relative to the test output folder; prepending it makes its programs win
            // over same-named ones later on PATH.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(Folder, "../../../../stubs")) + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public ServiceTests()
        {
            // A failed unpack fails the test before its body runs.
            Assert.True(unzipConfig());
        }

        static string Config(string file)
        {
            return Path.Combine(Folder, "config", file);
        }

        static void Wmi(string instances)
        {
            // Wmi("") gives a root with no instances, so every query returns nothing, as the
            // no-battery case needs.
            File.WriteAllText(Path.Combine(Folder, "wmi.xml"), "<WMI>" + instances + "</WMI>");
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(Folder, "wmi.xml"));
        }

        [Fact]
        public void OnStartRunsTheStepsToTheUpgradeAndOnStopEndsTheUpgradeTool()
        {
            // Sets the conditions under which the tests below see addStartup, isDiagPortOnly and
            // isBatteryAllow succeed.
            Registry.LocalMachine.CreateSubKey(RunKey).Close();
            Environment.SetEnvironmentVariable("PNP_PORTS", "Evritra Connect Diag Port (COM3)");
            Wmi("<Win32_Battery EstimatedChargeRemaining=\"80\"/>");
            // The log is named after the running process; deleting it first means the lines read
            // come from this run.
            string log = Path.Combine(Folder, Process.GetCurrentProcess().ProcessName + ".log");
            File.Delete(log);

            OnStart(null);
            // m_thr is private to Service1; Join returning true means the worker thread finished
            // within 30 seconds.
            Assert.True(((Thread)typeof(Service1).GetField("m_thr", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this)).Join(30000));
            string[] lines = File.ReadAllLines(log);
            // The third- and second-to-last lines are checked; the last line is left unchecked.
            Assert.EndsWith(" update version success!", lines[lines.Length - 3]);
            Assert.EndsWith(" test pass!", lines[lines.Length - 2]);
            Assert.True(File.Exists(Config("update/OneClickUpgrade.log")));

            // A copy of sleep named OneClickUpgrade runs for 30 seconds; it ending within 5
            // seconds shows that OnStop ended a process of that name.
            string fakeTool = Path.Combine(Path.GetTempPath(), "OneClickUpgrade");
            File.Copy("/bin/sleep", fakeTool, true);
            Process tool = Process.Start(fakeTool, "30");
            OnStop();
            Assert.True(tool.WaitForExit(5000));
        }

        [Fact]
        public void AddStartupRegistersTheExeInTheRunKey()
        {
            // With false, a missing key does not throw; without the key, addStartup returns false.
            Registry.LocalMachine.DeleteSubKeyTree(RunKey, false);
            Assert.False(addStartup());

            Registry.LocalMachine.CreateSubKey(RunKey).Close();
            Assert.True(addStartup());
            Assert.Equal(Path.Combine(Folder, "LService.exe"), Registry.LocalMachine.OpenSubKey(RunKey).GetValue("LService"));
        }

        [Fact]
        public void UnzipConfigReplacesConfigAndFailsWithoutTheZip()
        {
            File.Delete(Config("DPRConfig.xml"));
            Assert.True(unzipConfig());
            Assert.True(File.Exists(Config("DPRConfig.xml")));

            // The finally block moves the zip back, so later tests' constructors can still unpack
            // it.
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
            // Both sections use the key name value. After initTest, the INFO keys, including
            // detectBeforeDL, which the file lacked, read 0, while OTHER keeps 9.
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
            // One added space changes the file's hash, so the check fails.
            File.AppendAllText(Config("DPRConfig.xml"), " ");
            Assert.False(checkDPRConfigMD5());
        }

        [Fact]
        public void GetSarCfgValByPcNameFindsTheProductByItsFirstFourCharacters()
        {
            string sar;
            Assert.True(getSarCfgValByPcName("21AHCTO1WW", out sar));
            Assert.Equal("1", sar);

            // A name whose first four characters match no entry gives false and leaves sar null.
            Assert.False(getSarCfgValByPcName("20XWCTO1WW", out sar));
            Assert.Null(sar);
        }

        [Fact]
        public void GetConfVersionListReadsTheWhitelist()
        {
            var versions = new List<string>();
            Assert.True(getConfVersionList(ref versions));
            // The whitelist's versions come back in file order.
            Assert.Equal(new[] { "EC25.1001.02.01.03", "EC25.1001.02.01.05" }, versions);
        }

        [Fact]
        public void IsDiagPortOnlyWhenTheModemShowsNoOtherPort()
        {
            // PNP_PORTS is a semicolon-separated list of port names. Another device's port does
            // not matter, but a second port of the modem makes the result false.
            Environment.SetEnvironmentVariable("PNP_PORTS", "Communications Port (COM1);Evritra Connect Diag Port (COM3)");
            Assert.True(isDiagPortOnly());

            Environment.SetEnvironmentVariable("PNP_PORTS", "Evritra Connect Diag Port (COM3);Evritra Connect AT Port (COM4)");
            Assert.False(isDiagPortOnly());
        }

        [Fact]
        public void IsSimCardInsertUnlessNetshSaysSimNotInserted()
        {
            // MBN_READY_STATE is the ready state netsh reports; of the two shown, only SIM not
            // inserted gives false.
            Environment.SetEnvironmentVariable("MBN_READY_STATE", "SIM not inserted");
            Assert.False(isSimCardInsert());

            Environment.SetEnvironmentVariable("MBN_READY_STATE", "Initialized");
            Assert.True(isSimCardInsert());
        }

        [Fact]
        public void IsBatteryAllowFromAQuarterOrWithoutBattery()
        {
            Wmi("<Win32_Battery EstimatedChargeRemaining=\"80\"/>");
            Assert.True(isBatteryAllow());

            // 10 percent is refused and 80 allowed, so the limit lies between them; no battery
            // instance at all is allowed.
            Wmi("<Win32_Battery EstimatedChargeRemaining=\"10\"/>");
            Assert.False(isBatteryAllow());

            Wmi("");
            Assert.True(isBatteryAllow());
        }

        [Fact]
        public void GetPCInfoReadsTheBoardAndTheProcessor()
        {
            // getPCInfo reads Product from the board instance and ProcessorId from the processor
            // instance.
            Wmi("<Win32_BaseBoard Product=\"21AHCTO1WW\"/><Win32_Processor ProcessorId=\"BFEBFBFF000906A3\"/>");
            string product, processor;
            Assert.True(getPCInfo(out product, out processor));
            Assert.Equal("21AHCTO1WW", product);
            Assert.Equal("BFEBFBFF000906A3", processor);
        }

        [Fact]
        public void RunUpdateProcessRunsTheUpgradeTool()
        {
            // The tool writes its log beside itself, in config/update.
            Assert.True(runUpdateProcess());
            Assert.Contains("OneClickUpgrade ran", File.ReadAllText(Config("update/OneClickUpgrade.log")));

            // a tool that writes more than a pipe holds to each redirected stream still ends
            File.WriteAllText(Config("update/OneClickUpgrade.exe"), "#!/bin/sh\nhead -c 200000 /dev/zero; head -c 200000 /dev/zero >&2\n");
            Process.Start("chmod", "+x " + Config("update/OneClickUpgrade.exe")).WaitForExit();
            // The script fills stdout, then stderr, past what a pipe buffers. Task.Run with a
            // 60-second Wait turns a hang into a failed test instead of a stuck run.
            Assert.True(Task.Run(() => runUpdateProcess()).Wait(60000));
        }
    }
}
