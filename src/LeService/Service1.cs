/*
 * Runs as a Windows service whose background thread takes a mobile broadband modem through a fixed
 * sequence. It registers an executable to run at logon, unpacks config.zip and resets the upgrade
 * tool's progress file. Unless only a diagnostic port is present, it then opens a custom MBIM
 * device-service session, syncs a SAR value chosen by the motherboard product ID, checks the modem
 * software version against a whitelist and waits for a SIM. Finally it checks battery charge and
 * runs the bundled upgrade tool. Device values move as length-prefixed key/value records through
 * mbimGetCusKey and mbimSetCusKey, and every step appends to a log file named after the process.
 */
using MbnApi;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Management;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.IO.Compression;
using Selvilio.MobileBroadband;
using System.Threading;

namespace LeService
{
    /// <summary>
    /// Each step of the sequence returns a bool and logs its outcome, and runTest stops at the
    /// first step whose failure is treated as fatal.
    /// </summary>
    public class Service1 : ServiceBase
    {
        private const int MBIM_CID_DEVICE_CAPS = 1;
        private const int MBIM_CID_SUBSCRIBER_READY_STATUS = 2;

        /// <summary>
        /// Device-service GUID for every custom key read and write. getMBMService turns it into
        /// brace form before opening the service.
        /// </summary>
        private const string MBIM_SERVICE_ID_CUSTOM = "70e86c69-f3fe-5cb8-53fd-5851710b1f94";

        /// <summary>
        /// Relative paths here are resolved against the executable's directory by getFullPath, not
        /// against the current working directory.
        /// </summary>
        private const string IMAGE_INFO_FILE = @"config/ImageInfo.xml";
        private const string CONFIG_FILE = @"config.zip";

        private const string UPDATE_VERSION_TOOL_FILE = @"config/update/OneClickUpgrade.exe";
        private const string UPDATE_VERSION_TOOL_PROGRESS_FILE = @"config/update/progressdata.ini";

        /// <summary>
        /// Lowest allowed charge, in the same percent units that Win32_Battery reports for
        /// EstimatedChargeRemaining.
        /// </summary>
        private const int BATTERY_POWER_DOWNLIMIT = 25;

        private const string DPR_CONF_FILE = "config/DPRConfig.xml";
        private const string FIRMWARE_FILE = "config/Firmware.zip";
        private const string FIRMWARE_DIR = "config/update/images";
        /// <summary>
        /// INI file whose MD5 section maps a bare file name, such as DPRConfig.xml, to its expected
        /// hex digest.
        /// </summary>
        private const string SAR_MD5_FILE = "config/md5.ini";

        /// <summary>
        /// Win32 INI writer, used only to reset the upgrade tool's progress file.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

        /// <summary>
        /// Win32 INI reader. It fills the buffer with defaultValue when the key or file is missing,
        /// which getIniValue uses to detect a missing key.
        /// </summary>
        [DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int size, string filePath);

        /// <summary>
        /// Worker thread that runs the whole sequence so that OnStart can return to the service
        /// control manager at once.
        /// </summary>
        private Thread m_thr;

        private System.ComponentModel.IContainer components;

        public Service1()
        {
            InitializeComponent();
            // The thread is only created here. OnStart starts it, and a second start would throw
            // because a thread can be started once.
            m_thr = new Thread(runThr);
        }

        public void runThr()
        {
            // runTest returns on its first fatal failure, so the log line written here shows only
            // the overall result. The earlier log lines show which step stopped it.
            bool rs = runTest();
            addLog(rs ? "test pass!" + "\n" : "test fail!" + "\n");
        }

        protected override void OnStart(string[] args)
        {
            m_thr.Start();
        }

        /// <summary>
        /// Stops the worker if it is still running and then kills any upgrade tool process it may
        /// have launched, so no upgrade keeps running after the service stops.
        /// </summary>
        protected override void OnStop()
        {
            if (m_thr != null && m_thr.IsAlive)
            {
                m_thr.Abort();
            }
            killAllProcess();
        }

        /// <summary>
        /// The step order matters: the config files must be unpacked before initTest resets the
        /// progress INI inside them and before the SAR and version checks read the XML and INI
        /// files. A SAR failure is only logged, while every other failure ends the run with false.
        /// </summary>
        protected bool runTest()
        {
            addLog("begin add startup...");
            if (!addStartup())
            {
                addLog("add startup failed!");
                return false;
            }
            addLog("add startup success!");

            addLog("begin unzip config...");
            if (!unzipConfig())
            {
                addLog("unzip config failed!");
                return false;
            }
            addLog("unzip config success!");

            addLog("begin init test...");
            if (!initTest())
            {
                addLog("init test failed!");
                return false;
            }
            addLog("init test success!");

            // When the modem shows only a single diagnostic port, every MBIM step is skipped and
            // the run goes straight to the battery check and the update.
            if (!isDiagPortOnly())
            {
                addLog("begin try to open custom session...");
                // Waits up to 30 seconds for the custom device-service session, retrying every 500
                // ms.
                if (!tryToOpenCusSession(30000))
                {
                    addLog("try to open custom session failed!");
                    return false;
                }

                addLog("try to open custom session success!");
                addLog("begin run sar...");
                if (!runSAR())
                {
                    addLog("run sar failed!");
                }
                else
                {
                    addLog("run sar success!");
                }
                addLog("begin is need update...");
                // Returns true only when the device's software version appears in the whitelist,
                // so the update below runs only for a listed version.
                if (!isNeedUpdate())
                {
                    addLog("is need update failed!");
                    return false;
                }
                addLog("is need update success!");

                addLog("begin is sim card insert...");
                bool bWait = false;
                // Polls every 3 seconds with no time limit, logging the wait message only on the
                // first miss. The run blocks here until a SIM is reported or the thread is
                // aborted.
                while (!isSimCardInsert())
                {
                    if (!bWait)
                    {
                        addLog("wait for sim card insert!");
                    }
                    bWait = true;
                    Thread.Sleep(3000);
                }
                addLog("is sim card insert success!");
            }

            addLog("begin is battery allow...");
            if (!isBatteryAllow())
            {
                addLog("is battery allow failed!");
                return false;
            }
            addLog("is battery allow success!");

            if (!updateVersion())
            {
                addLog("update version failed!");
                return false;
            }

            addLog("update version success!");
            return true;
        }

        protected bool initTest()
        {
            // The upgrade tool is killed first so that the progress file reset by initProgressINI
            // is not still in use by an earlier run.
            killAllProcess();
            initProgressINI();
            return true;
        }

        protected void killAllProcess()
        {
            killProcess(getFileBaseName(UPDATE_VERSION_TOOL_FILE));
        }

        protected bool tryToOpenCusSession(int msTimeout)
        {
            // runForTimeout retries the session lookup every 500 ms until a session object is
            // returned or msTimeout passes. A timeout of 0 makes no attempt at all and fails.
            if (!runForTimeout(msTimeout, ()=>{
                return getMBMSession(MBIM_SERVICE_ID_CUSTOM) != null;
            }, 500))
            {
                addLog(string.Format("try to open custom session failed! timeout: {0}", msTimeout));
                return false;
            }

            addLog(string.Format("try to open custom session success! timeout: {0}", msTimeout));
            return true;
        }

        protected bool addStartup()
        {
            // Writes the value under HKLM, so it needs write access to the machine hive. An
            // exception on opening the key is reported as success by setRegisterLocalKey.
            return setRegisterLocalKey(@"Software\Microsoft\Windows\CurrentVersion\Run", "LService", getFullPath(@"LService.exe"));
        }
        protected bool unzipConfig()
        {
            if (!Directory.Exists(getFullPath(CONFIG_FILE)))
            {
                // Extracts next to the executable into a folder named after the zip without its
                // extension, for example BaseDirectory\config for config.zip, replacing any
                // existing folder of that name.
                if (!unzipFile(getFullPath(CONFIG_FILE), getFullPath(getFileBaseName(CONFIG_FILE))))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The first SAR read serves as a check that the device answers the custom key before
        /// anything is written.
        /// </summary>
        protected bool runSAR()
        {
            string strSarCfgValue = "";

            if (!getSARValue(ref strSarCfgValue))
            {
                return false;
            }

            // If DPRConfig.xml does not match its recorded MD5, the device's SAR value is cleared
            // to an empty string and the method fails, so a changed table is never applied.
            if (!checkDPRConfigMD5())
            {
                clearDeviceInfo();
                return false;
            }

            string strPCName = "";
            string pcPlatType = "";
            string strXMLSarVal = "";
            string strDevSarCfgValue = "";

            // strPCName receives the motherboard product string and pcPlatType the processor ID.
            // Only the product string is used for the lookup.
            if (!getPCInfo(out strPCName, out pcPlatType))
            {
                addLog("Get Pc info failed:" + strPCName + pcPlatType);
                return false;
            }
            addLog("Get Pc info:" + strPCName + ", " + pcPlatType);

            //通过PC名称查找XML节点的值
            if (!getSarCfgValByPcName(strPCName, out strXMLSarVal))
            {
                strXMLSarVal = "";//内置的表中没有查找到，下发空值到设备内

                // Without a table entry an empty value is written, and it is read back only to log
                // whether the device now holds it.
                if (!setSARValue(strXMLSarVal))
                {
                    addLog("SetSarCfgToDevice  failed:" + strXMLSarVal);
                    return false;
                }

                if (!getSARValue(ref strDevSarCfgValue))
                {
                    addLog("GetSarCfgFromDevice null failed:" + strDevSarCfgValue);
                    return false;
                }

                if (0==strXMLSarVal.CompareTo(strDevSarCfgValue))
                {
                    addLog("SetSarCfgToDevice null success:strXMLSarVal" + strXMLSarVal + " strDevSarCfgValue:" + strDevSarCfgValue);
                }
                else
                {
                    addLog("SetSarCfgToDevice null compare to read failed:" + strXMLSarVal);
                }
            }

            /*判断DPR是否需要写入*/
            if (!getSARValue(ref strDevSarCfgValue))
            {
                addLog("GetSarCfgFromDevice failed:" + strDevSarCfgValue);
                return false;
            }

            /*在设备里面的数据和XML值不同，则下载之*/
            if (0 != strXMLSarVal.CompareTo(strDevSarCfgValue))
            {
                addLog("SetSarCfgToDevice strXMLSarVal:" + strXMLSarVal + " strDevSarCfgValue:" + strDevSarCfgValue);

                if (!setSARValue(strXMLSarVal))
                {
                    addLog("SetSarCfgToDevice failed:" + strXMLSarVal);
                    return false;
                }
                //判断是否设置为成功，读一下设备
                if (!getSARValue(ref strDevSarCfgValue))
                {
                    addLog("GetSarCfgFromDevice failed,strDevSarCfgValue:" + strDevSarCfgValue);
                    return false;
                }

                // A read-back mismatch is only logged. The method still reaches the final success
                // return.
                if (0 == strXMLSarVal.CompareTo(strDevSarCfgValue))
                {
                    addLog("SetSarCfgToDevice success:" + strDevSarCfgValue);
                }
                else
                {
                    addLog("SetSarCfgToDevice compare to read failed:strXMLSarVal" + strXMLSarVal + " strDevSarCfgValue:" + strDevSarCfgValue);
                }
            }

            addLog("===========================SAR DPR TOOL RUN END Normally===========================");

            return true;
        }

        /*
         * 函数功能：获得执行进程所在电脑的名称和处理器信息
         * 输入：无
         * 输出：1、0、当前进程所在PC的名称
         *       2、电脑平台的信息
         * 返回值：true 表示 获取对应电脑基本信息成功
         *         false表示 未获取对应电脑基本信息成功
         * */
        public bool getPCInfo(out string strPcName, out string strPcPlatType)
        {
            // If WMI returns no baseboard rows, both outputs stay null while the method still
            // returns true.
            strPcName = null;
            strPcPlatType = null;
            try
            {
                 // 查询主板信息
                ManagementObjectSearcher baseBoardSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
                // With several rows, the last baseboard's Product value wins. The processor query
                // runs again for each baseboard, and the last processor's ID wins.
                foreach (ManagementObject baseBoard in baseBoardSearcher.Get())
                {
                    string product = baseBoard["Product"] as string;
                    addLog("BIOS Product: " + product);

                    strPcName = product;

                    /// 查询 Processor 信息
                    ManagementObjectSearcher processorSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                     foreach (ManagementObject processor in processorSearcher.Get())
                    {
                        string processorId = processor["ProcessorID"] as string;
                        addLog("BIOS Processor ID: " + processorId);
                        
                        strPcPlatType = processorId;
                    }
                }
            }
            catch (Exception ex)
            {
                addLog("Get PC info failed.An exception error occurred: " + ex.Message);
                // Any WMI exception is caught here and reported as a false result, without
                // rethrowing.
                return false;//Get PC info failed
            }
            return true;
        }

        public bool getSarCfgValByPcName(string strPcName, out string strXMLSarVal)
        {
            // The output stays null on each failure path except when the SAR node exists.
            strXMLSarVal = null;

            string selectedProductId = null;
            // The XML is read from the config folder that unzipConfig extracts, and its MD5 is
            // checked by runSAR before this lookup.
            string strDprCfgXmlPath = getFullPath(DPR_CONF_FILE);
            addLog(strDprCfgXmlPath);
            // 检查文件是否存在
            if (!File.Exists(strDprCfgXmlPath))
            {
                addLog("XML file not found:"+ strDprCfgXmlPath);
                return false;
            }

            try
            {
                //截取strPcName字符串的前四位 作为ID去查找对应的SAR
                selectedProductId = strPcName.Substring(0, 4);

                // 加载XML文件
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(strDprCfgXmlPath);

                // 使用XPath查询选中的产品ID对应的SAR VALUE属性值
                XmlNode productNode = xmlDoc.SelectSingleNode($"//PRODUCT[@ID='{selectedProductId}']");
                if (productNode != null)
                {
                    // 找到 SAR 节点的 VALUE 属性
                    XmlNode sarNode = productNode.SelectSingleNode("SAR");
                    if (sarNode != null)
                    {
                        // A SAR node without a VALUE attribute makes Attributes["VALUE"] null, and
                        // the resulting exception is handled by the catch below.
                        string sarValue = sarNode.Attributes["VALUE"].Value;
                        addLog($"SAR VALUE for PRODUCT ID {selectedProductId}: {sarValue}");

                        strXMLSarVal = sarValue;    //取得通过产品ID取得的SAR值
                    }
                    else
                    {
                        addLog($"SAR node not found for PRODUCT ID {selectedProductId}");
                        return false;
                    }
                }
                else
                {
                    addLog($"XML info get failed . not found the product id info:" + selectedProductId);
                    strXMLSarVal = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                addLog("Find xml node attribute value failed :An error occurred: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes an empty SAR value to the device, the same value runSAR uses when no table entry
        /// matches.
        /// </summary>
        public bool clearDeviceInfo()
        {
            string strDevSarCfgValue = "";
            if (!setSARValue(strDevSarCfgValue))
            {
                addLog("SetSarCfgToDevice  failed:" + strDevSarCfgValue);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Relative name that checkFileMD5 resolves under the executable's directory, and whose
        /// file name is also the lookup key in md5.ini.
        /// </summary>
        public bool checkDPRConfigMD5()
        {
            if (!checkFileMD5(DPR_CONF_FILE))
            {
                addLog("check DPR Config MD5 failed!");
                return false;
            }
            addLog(string.Format("check DPR Config MD5 success: {0}", DPR_CONF_FILE));
            return true;
        }

        /// <summary>
        /// Files with no entry in md5.ini are skipped rather than failed, so only listed firmware
        /// files are checked. The first mismatching listed file ends the check with false.
        /// </summary>
        public bool checkFirmwareMD5()
        {
            string[] fileList = Directory.GetFiles(FIRMWARE_DIR);
            foreach (var file in fileList)
            {
                if (!hasFileMD5Value(file))
                {
                    continue;
                }
                if (!checkFileMD5(file))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The actual digest comes from the file's bytes and the expected one from md5.ini under
        /// the file name alone. For example, config/DPRConfig.xml is looked up as key
        /// DPRConfig.xml.
        /// </summary>
        public bool checkFileMD5(string strFile)
        {
            strFile = getFullPath(strFile);
            string strReal = "";
            if (!getFileMD5(strFile, ref strReal))
            {
                addLog(string.Format("get File MD5 failed: {0}", strFile));
                return false;
            }
            addLog(string.Format("get File MD5 success: {0}, {1}", strReal, strFile));

            string strExpect = "";
            if (!getMD5Value(Path.GetFileName(strFile), ref strExpect))
            {
                addLog(string.Format("get conf MD5 failed!"));
                return false;
            }
            addLog(string.Format("get conf MD5 success: {0}", strExpect));
            // getFileMD5 produces lowercase hex, while the INI value may be in either case, so the
            // comparison ignores case.
            if (!String.Equals(strExpect, strReal, StringComparison.OrdinalIgnoreCase))
            {
                addLog(string.Format("file MD5 is not equal to conf MD5: ({0} =>{1})", strReal, strExpect));
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when md5.ini exists and has any entry for this file name, including an empty one.
        /// </summary>
        public bool hasFileMD5Value(string strFile)
        {
            string rs = "";
            return getFileMD5Value(strFile, ref rs);
        }

        public bool getFileMD5Value(string strFile, ref string rs)
        {
            return getMD5Value(Path.GetFileName(strFile), ref rs);
        }

        public bool getMD5Value(string key, ref string rs)
        {
            string strConfFile = getFullPath(SAR_MD5_FILE);
            // Looks in section MD5 of md5.ini. A missing INI file or a missing key both give
            // false.
            return getIniValue(strConfFile, "MD5", key, ref rs);
        }

        /// <summary>
        /// Returns true only when the first output line containing "state" (any case) lacks "SIM
        /// not inserted". No such line, a failed start or any exception gives false.
        /// </summary>
        protected bool isSimCardInsert()
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                // 设置 PowerShell 命令和参数，切换终端代码页为 437
                psi.FileName = "powershell.exe";
                psi.Arguments = "chcp 437; netsh mbn show readyinfo interface=\"*\"";
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.CreateNoWindow = true;

                using (Process process = new Process())
                {
                    process.StartInfo = psi;

                    if (!process.Start())
                    {
                        addLog("start process failed!");
                        return false;
                    }
                    // Output is read to the end before waiting for exit, so a full output pipe
                    // cannot block the child while this thread waits.
                    Thread.Sleep(500);
                    
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    // Lines are split on CR and LF with empty ones dropped. Only the first
                    // matching line is examined, because both branches return.
                    foreach (var stateLine in new List<string>(output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)).Where(line => line.ToLower().Contains("state")).ToList())
                    {
                        addLog(stateLine);
                        if (stateLine.Contains("SIM not inserted"))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// A machine with no Win32_Battery instance passes. For example, charge 24 fails and charge
        /// 25 passes, because the test is strictly below 25.
        /// </summary>
        protected bool isBatteryAllow()
        {
            ManagementObjectSearcher 
                query = new ManagementObjectSearcher("SELECT * FROM Win32_Battery");
            ManagementObjectCollection.ManagementObjectEnumerator e = query.Get().GetEnumerator();
            if (!e.MoveNext())
            {
                addLog("can not find battery!");
                return true;
            }
            // Only the first battery instance is read. A missing EstimatedChargeRemaining converts
            // to 0 and therefore fails the check.
            double battery = Convert.ToDouble(e.Current["EstimatedChargeRemaining"]);
            addLog(string.Format("get charge remain: {0}", battery));
            if (battery < BATTERY_POWER_DOWNLIMIT)
            {
                addLog(string.Format("battery remain judge failed: {0}" +
                    " => {1}", BATTERY_POWER_DOWNLIMIT, battery));
                return false;
            }
            addLog("battery remain judge pass!");
            return true;
        }

        /// <summary>
        /// Treats a successful SW_VER custom-key read as the newer device API, and any failure as
        /// the older one.
        /// </summary>
        protected bool isMBIMApiNew()
        {
            string rs = "";
            if (!getDeviceVersion(ref rs))
            {
                addLog("mbim api is old!");
                return false;
            }
            addLog("mbim api is new!");
            return true;
        }

        /// <summary>
        /// Exact, case-sensitive match of the device's SW_VER against each whitelist entry. An
        /// empty whitelist or no match returns false.
        /// </summary>
        protected bool isNeedUpdate()
        {
            string strReal = "";
            if (!getDeviceVersion(ref strReal))
            {
                addLog("getDeviceVersion failed!");
                return false;
            }
            addLog("getDeviceVersion success!");
            List<string> lstExp = new List<string>();
            if (!getConfVersionList(ref lstExp))
            {
                addLog("getConfVersionList failed!");
                return false;
            }
            addLog("getConfVersionList success!");
            addLog("begin check version...");

            foreach (string strExp in lstExp)
            {
                if (strReal == strExp)
                {
                    addLog(string.Format("check version ok: {0}!", strExp));
                    return true;
                }
            }

            addLog("check version failed!");
            return false;
        }

        protected bool updateVersion()
        {
            if (!runUpdateProcess())
            {
                addLog("run update process failed!");
                return false;
            }
            addLog("run update process success!");
            return true;
        }

        /// <summary>
        /// Both output streams are read asynchronously with no handlers attached, which drains them
        /// so the tool cannot stall on a full pipe. The tool's exit code is not checked, so any run
        /// that starts returns true.
        /// </summary>
        protected bool runUpdateProcess()
        {
            Process process = new Process();
            process.StartInfo.FileName = getFullPath(UPDATE_VERSION_TOOL_FILE);
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = false;
            if (!process.Start())
            {
                addLog(string.Format("start version tool failed: {0}", process.StartInfo.FileName));
                return false;
            }
            addLog(string.Format("start version tool success: {0}", process.StartInfo.FileName));
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Blocks the worker until the upgrade tool exits. OnStop also kills the tool by name.
            process.WaitForExit();
            return true;
        }

        /// <summary>
        /// Sets value, dlState and detectBeforeDL in section INFO to "0", so the progress file
        /// starts from zero values for this run. The API creates the file if it is missing, and its
        /// return values are not checked.
        /// </summary>
        private bool initProgressINI()
        {
            string path = getFullPath(UPDATE_VERSION_TOOL_PROGRESS_FILE);
            WritePrivateProfileString("INFO", "value", "0", path);
            WritePrivateProfileString("INFO", "dlState", "0", path);
            WritePrivateProfileString("INFO", "detectBeforeDL", "0", path);
            return true;
        }

        private void addLog(string v)
        {
            // Appends to <process name>.log in the executable's directory with a second-resolution
            // local timestamp. Each call opens and closes the file.
            File.AppendAllText(Path.Combine(getStartupPath(), string.Format("{0}.log", getAppBaseName())),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + v + "\n");
        }

        protected bool getSARValue(ref string rs)
        {
            return mbimGetCusKey("SAR", ref rs);
        }

        protected bool setSARValue(string v)
        {
            return mbimSetCusKey("SAR", v);
        }

        protected bool getDeviceVersion(ref string rs)
        {
            return mbimGetCusKey("SW_VER", ref rs);
        }

        /// <summary>
        /// Maps the device's SIM_STATE string: "PRESENT" gives true and "ABSENT" gives false. Any
        /// other text, or a failed read, returns false and leaves rs unchanged.
        /// </summary>
        protected bool getSIMState(ref bool rs)
        {
            string strOut = "";
            if (!mbimGetCusKey("SIM_STATE", ref strOut))
            {
                return false;
            }
            if ("PRESENT" == strOut)
            {
                rs = true;
            }
            else if ("ABSENT" == strOut)
            {
                rs = false;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends command 1 with no payload and expects a dictionary that has an "FW Info" entry. A
        /// response of any other type still returns true with rs unchanged.
        /// </summary>
        protected bool getFWVersion(ref string rs)
        {
            object v = new object();
            if (!mbimGetParam(MBIM_SERVICE_ID_CUSTOM, 1, null, ref v))
            {
                return false;
            }
            string k = "FW Info";
            if (v is Dictionary<string, object>)
            {
                Dictionary<string, object> d = v as Dictionary<string, object>;
                if (!d.ContainsKey(k))
                {
                    return false;
                }
                rs = d[k].ToString();
            }
            return true;
        }

        /// <summary>
        /// Entries are appended to the list passed in, one per child of the whitelist node, using
        /// each child's InnerText.
        /// </summary>
        protected bool getConfVersionList(ref List<string> rs)
        {
            XmlDocument doc = new XmlDocument();
            string strFile = getFullPath(IMAGE_INFO_FILE);
            if (!loadXml(strFile, ref doc))
            {
                addLog("load image info xml failed!");
                return false;
            }
            addLog("load image info xml success!");
            // Path relative to the document node, so the root element must be COLLECTION. Only the
            // first matching whitelist is used.
            XmlNode nodeWhitelist = doc.SelectSingleNode("COLLECTION/carrier-image/carrier/whitelist");
            if (nodeWhitelist == null)
            {
                addLog("select node [COLLECTION/carrier-image/carrier/whitelist] failed!");
                return false;
            }
            addLog("select node [COLLECTION/carrier-image/carrier/whitelist] success!");
            foreach (XmlNode node in nodeWhitelist.ChildNodes)
            {
                rs.Add(node.InnerText);
            }
            return true;
        }

        /// <summary>
        /// Sends a 4-byte key length followed by the ASCII key. For "SAR" on a little-endian
        /// machine the request is 03 00 00 00 'S' 'A' 'R', 7 bytes.
        /// </summary>
        protected bool mbimGetCusKey(string key, ref string rs)
        {
            byte[] valKey = Encoding.ASCII.GetBytes(key);
            int lenReq = 4 + valKey.Length;
            byte[] reqKey = BitConverter.GetBytes(valKey.Length);
            byte[] reqData = new byte[lenReq];
            Array.Copy(reqKey, reqData, 4);
            Array.Copy(valKey, 0, reqData, 4, valKey.Length);
            object oRS = new object();
            if (!mbimGetParam(MBIM_SERVICE_ID_CUSTOM, 2, reqData, ref oRS, 1000))
            {
                return false;
            }

            byte[] rData = (byte[])oRS;
            // The response repeats the key in the same layout and then carries the value. For
            // "SAR" the value length sits at offset 7 and the value bytes start at offset 11.
            int iLenKey = BitConverter.ToInt32(rData, 0);
            int iBeginKey = 4;
            int iEndKey = iBeginKey + iLenKey;
            if (iLenKey <= 0)
            {
                return false;
            }
            byte[] keyRData = new byte[iEndKey - iBeginKey];
            Array.Copy(rData, iBeginKey, keyRData, 0, iEndKey - iBeginKey);
            string val = Encoding.ASCII.GetString(keyRData);
            // The echoed key must equal the requested one. That also guarantees the value length
            // read at offset lenReq falls right after the key.
            if (key != val)
            {
                return false;
            }
            int iLenVal = BitConverter.ToInt32(rData, lenReq);
            // A zero-length value still returns true but leaves rs unchanged, so a caller's
            // previous value survives.
            if (iLenVal > 0)
            {
                int iBeginVal = lenReq + 4;
                int iEndVal = iBeginVal + iLenVal;
                byte[] valRData = new byte[iEndVal - iBeginVal];
                Array.Copy(rData, iBeginVal, valRData, 0, iEndVal - iBeginVal);
                rs = Encoding.ASCII.GetString(valRData);
            }
            return true;
        }

        /// <summary>
        /// Builds two length-prefixed fields back to back. For key "SAR" and value "AB" the buffer
        /// is 13 bytes: length 3 at 0, key at 4, length 2 at 7, value at 11.
        /// </summary>
        public bool mbimSetCusKey(string key, string val)
        {
            byte[] byteKey = Encoding.ASCII.GetBytes(key);
            byte[] byteVal = Encoding.ASCII.GetBytes(val);
            int lenKey = 4 + byteKey.Length;
            int lenVal = 4 + byteVal.Length;

            byte[] tmpLenKey = BitConverter.GetBytes(byteKey.Length);
            byte[] tmpLenVal = BitConverter.GetBytes(byteVal.Length);

            byte[] reqData = new byte[lenKey + lenVal];
            Array.Copy(tmpLenKey, reqData, 4);
            Array.Copy(byteKey, 0, reqData, 4, byteKey.Length);
            Array.Copy(tmpLenVal, 0, reqData, lenKey, 4);
            Array.Copy(byteVal, 0, reqData, lenKey + 4, byteVal.Length);
            if (!mbimSetParam(MBIM_SERVICE_ID_CUSTOM, 2, reqData, 1000))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Up to three full attempts, each opening a fresh session, with a 500 ms pause after each
        /// failure, the last one included.
        /// </summary>
        private bool mbimGetParam(string svcID, uint cmd, byte[] data, ref object rs, int msTimeout = 0)
        {
            int count = 3;
            for (int i = 0; i < count; ++i)
            {
                if (mbimGetParamPriv(svcID, cmd, data, ref rs, msTimeout))
                {
                    return true;
                }
                Thread.Sleep(500);
            }
            return false;
        }

        private bool mbimGetParamPriv(string svcID, uint cmd, byte[] data, ref object rs, int msTimeout = 0)
        {
            // Logs the request payload decoded as UTF-8, so the length prefixes show up as control
            // characters in the log.
            addLog(string.Format("mbim get param: {0}, {1}, {2}", svcID, cmd, Encoding.UTF8.GetString(data)));
            MobileBroadbandDeviceServiceCommandSession session = getMBMSession(svcID);
            if (session == null)
            {
                addLog("add mbim session failed!");
                return false;
            }
            addLog("add mbim session success!");

            MobileBroadbandDeviceServiceCommandResult tmpRS = null;
            if (!runForPass(3, () =>
            {
                // Blocks on the asynchronous query. runForPass makes up to three sends 500 ms
                // apart while the result is null.
                tmpRS = session.SendQueryCommandAsync(cmd, data).Result;
                if (tmpRS != null)
                {
                    return true;
                }
                addLog("try send query command async again...");
                return false;
            }, 500))
            {
                addLog("send query command async failed!");
                return false;
            }
            addLog("send query command async success!");

            // With msTimeout 0 this loop makes no check. Otherwise it polls the status every
            // millisecond until it is non-zero or the time runs out, and the status is then tested
            // below.
            runForTimeout(msTimeout, () => 
            {
                return tmpRS.StatusCode != 0;
            }, 1);

            if (tmpRS.StatusCode != 0)
            {
                addLog("status code is not 0!");
                return false;
            }
            addLog("status code is 0!");

            // An empty payload counts as failure, so callers only ever receive a non-empty byte
            // array.
            if (tmpRS.ResponseData.Length == 0)
            {
                addLog("response data is empty!");
                return false;
            }

            rs = tmpRS.ResponseData;
            addLog("response data get ok!");

            return true;
        }

        /// <summary>
        /// Same retry scheme as mbimGetParam: three attempts, each with its own session, 500 ms
        /// apart.
        /// </summary>
        private bool mbimSetParam(string svcID, uint cmd, byte[] data, int msTimeout = 0)
        {
            int count = 3;
            for (int i = 0; i < count; ++i)
            {
                if (mbimSetParamPriv(svcID, cmd, data, msTimeout))
                {
                    return true;
                }
                Thread.Sleep(500);
            }
            return false;
        }

        private bool mbimSetParamPriv(string svcID, uint cmd, byte[] data, int msTimeout = 0)
        {
            MobileBroadbandDeviceServiceCommandSession session = getMBMSession(svcID);
            if (session == null)
            {
                addLog("add mbim session failed!");
                return false;
            }
            addLog("add mbim session success!");

            MobileBroadbandDeviceServiceCommandResult tmpRS = null;
            if (!runForPass(3, () =>
            {
                // Blocks on the asynchronous set. runForPass retries up to three times while the
                // result is null.
                tmpRS = session.SendSetCommandAsync(cmd, data).Result;
                if (tmpRS != null)
                {
                    return true;
                }
                addLog("try send set command async again...");
                return false;
            }, 500))
            {
                addLog("send set command async failed!");
                return false;
            }
            addLog("send set command async success!");
            
            runForTimeout(msTimeout, () => 
            {
                return tmpRS.StatusCode != 0;
            }, 1);
            // Only the status code decides success. A set command's response data is not read.
            if (tmpRS.StatusCode != 0)
            {
                addLog("status code is not 0!");
                return false;
            }
            addLog("status code is 0!");
            return true;
        }

        private MobileBroadbandDeviceServiceCommandSession getMBMSession(string svcID)
        {
            MobileBroadbandDeviceService svc = getMBMService(svcID);
            if (svc == null)
            {
                addLog(string.Format("getMBMService failed: {0}", svcID));
                return null;
            }
            // A new command session is opened on every call, and it is not closed here.
            return svc.OpenCommandSession();
        }

        private MobileBroadbandDeviceService getMBMService(string id)
        {
            // CLSID from which the COM interface manager is created below. A new manager is
            // created on every call.
            Guid CLSID_MbnInterfaceManager = new Guid("BDFEE05B-4418-11DD-90ED-001C257CCFF1");
            var mbnInterfaceManager = (MbnInterfaceManager)Activator.CreateInstance(
                Marshal.GetTypeFromCLSID(CLSID_MbnInterfaceManager));

            // Event sinks are registered before the interface list is requested, and every call
            // registers a fresh set.
            InitEvent(mbnInterfaceManager);

            Array interfaceArray = null;
            try
            {
                interfaceArray = mbnInterfaceManager.GetInterfaces();
            }
            catch (Exception ex)
            {
                addLog(string.Format("get GetInterfaces failed: {0}", ex.ToString()));
                return null;
            }

            if (interfaceArray == null)
            {
                addLog("interfaces is null!");
                return null;
            }
            // Only the first modem interface is used, even when several are present.
            var interfaces = interfaceArray as IMbnInterface[];
            if (interfaces == null || interfaces.Length == 0)
            {
                addLog("interfaces list is empty!");
                return null;
            }
            string interfaceid = interfaces[0].InterfaceID;
            // Format "B" wraps the GUID in braces, for example
            // "{70e86c69-f3fe-5cb8-53fd-5851710b1f94}" for the custom service ID.
            string svcid = Guid.Parse(id).ToString("B");
            return new MobileBroadbandDeviceService(interfaceid, svcid);
        }

        /// <summary>
        /// Advises one sink object on each of ten event interfaces. The returned cookies are kept
        /// only in a local, so these connections are never unadvised here.
        /// </summary>
        private void InitEvent(MbnInterfaceManager mbnInterfaceManager)
        {
            // Without connection point support no events are registered, and the caller continues
            // anyway.
            var cpc = mbnInterfaceManager as IConnectionPointContainer;
            if (cpc == null)
                return;

            IConnectionPoint icp;
            uint cookie;

            var connectionId = typeof(IMbnConnectionContextEvents).GUID;
            cpc.FindConnectionPoint(ref connectionId, out icp);
            icp.Advise(new MbnConnectionContextEvent(), out cookie);

            connectionId = typeof(IMbnInterfaceEvents).GUID;
            cpc.FindConnectionPoint(ref connectionId, out icp);
            icp.Advise(new MbnInterfaceEvent(), out cookie);

            connectionId = typeof(IMbnInterfaceManagerEvents).GUID;
            cpc.FindConnectionPoint(ref connectionId, out icp);
            icp.Advise(new MbnInterfaceManagerEvent(), out cookie);

            connectionId = typeof(IMbnMultiCarrierEvents).GUID;
            cpc.FindConnectionPoint(ref connectionId, out icp);
            icp.Advise(new MbnMultiCarrierEvent(), out cookie);

            connectionId = typeof(IMbnPinEvents).GUID;
            cpc.FindConnectionPoint(ref connectionId, out icp);
            icp.Advise(new MbnPinEvent(), out cookie);

            connectionId = typeof(IMbnPinManagerEvents).GUID;
            cpc.FindConnectionPoint(ref connectionId, out icp);
            icp.Advise(new MbnPinManagerEvent(), out cookie);

            connectionId = typeof(IMbnRadioEvents).GUID;
            cpc.FindConnectionPoint(ref connectionId, out icp);
            icp.Advise(new MbnRadioEvent(), out cookie);

            connectionId = typeof(IMbnRegistrationEvents).GUID;
            cpc.FindConnectionPoint(ref connectionId, out icp);
            icp.Advise(new MbnRegistrationEvent(), out cookie);

            connectionId = typeof(IMbnServiceActivationEvents).GUID;
            cpc.FindConnectionPoint(ref connectionId, out icp);
            icp.Advise(new MbnServiceActivationEvent(), out cookie);

            connectionId = typeof(IMbnSignalEvents).GUID;
            cpc.FindConnectionPoint(ref connectionId, out icp);
            icp.Advise(new MbnSignalEvent(), out cookie);
        }

        /// <summary>
        /// Opens the key under HKLM for writing. A key that does not exist returns false, and the
        /// value is created or overwritten as a string.
        /// </summary>
        protected bool setRegisterLocalKey(string strPath, string strKey, string strVal)
        {
            RegistryKey rPath;
            try
            {
                rPath = Registry.LocalMachine.OpenSubKey(strPath, true);
            }
            catch (Exception ex)
            {
                return true; //维持原状
            }

            if (rPath == null)
            {
                return false;
            }
            rPath.SetValue(strKey, strVal);
            rPath.Close();
            return true;
        }

        /// <summary>
        /// A load exception gives false. A successful load also needs a root element for true.
        /// </summary>
        private bool loadXml(string strFile, ref XmlDocument rs)
        {
            try
            {
                rs.Load(strFile);
            }
            catch (Exception ex)
            {
                return false;
            }
            if (rs != null)
            {
                return rs.DocumentElement != null;
            }
            return false;
        }

        /// <summary>
        /// The sentinel tells a missing key apart from a present but empty one. The 255-character
        /// buffer caps the value length the API can return.
        /// </summary>
        public bool getIniValue(string strFile, string section, string key, ref string rs)
        {
            // Checked first because the API returns the default value rather than an error when
            // the file is missing.
            if (!File.Exists(strFile))
            {
                return false;
            }
            string invalidKey = "-------";
            StringBuilder value = new StringBuilder(255);
            GetPrivateProfileString(section, key, invalidKey, value, value.Capacity, strFile);
            if (invalidKey == value.ToString())
            {
                return false;
            }
            rs = value.ToString();
            return true;
        }

        /// <summary>
        /// Returns the digest as 32 lowercase hex characters. A file that cannot be opened gives
        /// false with rs unchanged.
        /// </summary>
        public bool getFileMD5(string strFile, ref string rs)
        {
            MD5 md5 = MD5.Create();
            FileStream fileInput = null;
            try
            {
                fileInput = File.OpenRead(strFile);
            }
            catch (Exception)
            {
                return false;
            }

            byte[] retVal = md5.ComputeHash(fileInput);

            rs = BitConverter.ToString(retVal).Replace("-", "").ToLower();
            return true;
        }

        string getAppBaseName()
        {
            // Process name without extension, which also names the log file.
            return Process.GetCurrentProcess().ProcessName;
        }

        string getFullPath(string v)
        {
            return Path.Combine(getStartupPath(), v);
        }

        string getStartupPath()
        {
            // Directory of the running executable, used as the base for every config, tool and log
            // path.
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Returns the file name without directory or extension, for example "OneClickUpgrade" for
        /// the upgrade tool path.
        /// </summary>
        string getFileBaseName(string v)
        {
            return Path.GetFileNameWithoutExtension(getFullPath(v));
        }

        /// <summary>
        /// Matches the exact process name without ".exe". Errors from processes that already exited
        /// or cannot be killed are ignored.
        /// </summary>
        void killProcess(string processName)
        {
            foreach (Process myproc in Process.GetProcesses())
            {
                if (myproc.ProcessName == processName)
                {
                    try
                    {
                        myproc.Kill();
                        myproc.WaitForExit();
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A missing zip file gives false before any folder is touched.
        /// </summary>
        bool unzipFile(string srcFile, string desDir)
        {
            if (!File.Exists(srcFile))
            {
                return false;
            }
            // Clears an existing destination so extraction does not throw on files that already
            // exist. A failed delete is ignored, and any leftover file then makes the extraction
            // below fail.
            if (Directory.Exists(desDir))
            {
                try
                {
                    Directory.Delete(desDir, true);
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                Directory.CreateDirectory(desDir);
            }

            try
            {
                ZipFile.ExtractToDirectory(srcFile, desDir);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls cb up to count times and sleeps msTimeout between tries, also after the last
        /// failed try. A count of 0 returns false without calling cb.
        /// </summary>
        protected bool runForPass(int count, Func<bool> cb, int msTimeout = 0)
        {
            for (int i = 0; i < count; ++ i)
            {
                if (cb())
                {
                    return true;
                }
                if (msTimeout > 0)
                {
                    Thread.Sleep(msTimeout);
                }
            }
            return false;
        }

        /// <summary>
        /// Calls cb until it returns true or msTimeout milliseconds have passed since the first
        /// call. A timeout of 0 or less returns false without calling cb.
        /// </summary>
        protected bool runForTimeout(int msTimeout, Func<bool> cb, int msInterval = 0)
        {
            DateTime dtBegin = DateTime.Now;
            while ((DateTime.Now - dtBegin).TotalMilliseconds < msTimeout)
            {
                if (cb())
                {
                    return true;
                }
                if (msInterval > 0)
                {
                    Thread.Sleep(msInterval);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when exactly one port name contains the vendor name string and that
        /// port is a diagnostic port.
        /// </summary>
        protected bool isDiagPortOnly()
        {
            bool hasDiagPort = false;
            int portCount = 0;
            // Returning false stops the scan, so the first matching non-Diag port ends it. For
            // example, a Diag port and a Modem port together end with a count of 2, which gives
            // false.
            getPortList((string v) => {
                addLog("scan port: " + v);
                if (v.IndexOf("Evritra Connect", 0, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    addLog("matched[Evritra Connect] port: " + v);
                    portCount ++;
                    if (v.IndexOf("Diag", 0, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        addLog("matched[Diag] port: " + v);
                        hasDiagPort = true;
                    }
                    else
                    {
                        addLog("not matched[Diag] port: " + v);
                        return false;
                    }
                }
                return true;
            });
            addLog(string.Format("hasDiagPort: {0}, port count: {1}", hasDiagPort, portCount));
            return hasDiagPort && 1 == portCount;
        }

        /// <summary>
        /// The callback can end the iteration early by returning false. Failure to list the ports
        /// also returns false, which isDiagPortOnly ignores.
        /// </summary>
        protected bool getPortList(Func<string, bool> cb)
        {
            var rs = new List<string>();
            if (!getPortList(ref rs))
            {
                return false;
            }
            foreach (var v in rs)
            {
                if (!cb(v))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Lists the friendly names of Ports-class devices whose status is OK, one per output line,
        /// replacing the list passed in.
        /// </summary>
        protected bool getPortList(ref List<string> rs)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "powershell.exe";
                psi.Arguments = "Get-PnpDevice -Class Ports | Where-Object {$_.Status -eq 'OK'} | Select-Object -ExpandProperty Name";
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.CreateNoWindow = true;

                using (Process process = new Process())
                {
                    process.StartInfo = psi;

                    if (!process.Start())
                    {
                        addLog("start process failed!");
                        return false;
                    }
                    Thread.Sleep(500);

                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    rs = new List<string>(output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Releases the designer component container, if any, before base service cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the name by which the service control manager identifies this service.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceName = "LeService";
        }
    }
}
