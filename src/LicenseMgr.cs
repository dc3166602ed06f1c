/*
 * Answers license questions from values kept in the Windows registry under the suite key and from
 * files beside the entry assembly. GetLicenseInfo turns a component key into a display name and
 * reads its encoded status and error values from the LCILPEL subkey through
 * ReadStatusFromRegistry. GetIfSupportExpired combines two encoded numbers from text files with
 * the support expiry held by a LicenseAccessor, and may write MSCilpel.txt. Private helpers count
 * configured items by walking folders beside the executable and summing registry values decoded
 * with DecyptString. Most failures are swallowed and turn into "", 0 or false.
 */
using CommonLicenseMgrCs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;

namespace CleanUp
{
    internal static class LicenseMgr
    {
        /// <summary>
        /// Unknown keys pass through unchanged. The result becomes the prefix of the registry value
        /// names, so "SQLSOFTWARE" leads GetLicenseInfo to read "SQL Server_Stat" and "SQL
        /// Server_Err".
        /// </summary>
        private static string TranslateComponentName(string component)
        {
            string compName = component;
            switch (component)
            {
                case "LADCSOFTWARE":
                    compName = "Active Directory Cleaner";
                    break;
                case "LUPERSOFTWARE":
                    compName = "User Password Expiration Reminder";
                    break;
                case "FSASOFTWARE":
                    compName = "File Server";
                    break;
                case "SHAREPOINTSOFTWARE":
                    compName = "SharePoint Server";
                    break;
                case "SQLSOFTWARE":
                    compName = "SQL Server";
                    break;
                case "AD_GPSOFTWARE":
                    compName = "Active Directory & Group Policy";
                    break;
                case "EXCHANGESOFTWARE":
                    compName = "Exchange Server";
                    break;
                case "ExchangeOnlineSOFTWARE":
                    compName = "Exchange Online";
                    break;
                case "SharePointOnlineSOFTWARE":
                    compName = "SharePoint Online";
                    break;
                case "AzureAdSOFTWARE":
                    compName = "Azure Active Directory";
                    break;
                case "OneDriveSOFTWARE":
                    compName = "OneDrive";
                    break;
                case "SkypeSOFTWARE":
                    compName = "Skype For Business";
                    break;
                case "DropboxSOFTWARE":
                    compName = "Dropbox";
                    break;
                case "AWSS3SOFTWARE":
                    compName = "AWS S3";
                    break;
                case "GSuiteSOFTWARE":
                    compName = "GSuite";
                    break;
                case "DdcSOFTWARE":
                    compName = "Data Discovery and Classification";
                    break;
                case "UebaSOFTWARE":
                    compName = "UEBA";
                    break;
            }

            return compName;
        }

        /// <summary>
        /// Builds the path SysazoAuditor Suite\SysazoAuditor Suite\UCEDT under HKLM one level at a
        /// time and stores the value there as a string. On a 64-bit OS the path is placed under
        /// Wow6432Node explicitly.
        /// </summary>
        public static bool WriteStatusintoRegistry(string strKeyName, string strKeyValue)
        {
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    RegistryKey key64 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", true);
                    // CreateSubKey opens the key if it already exists, so repeated calls do not
                    // fail. The key is then reopened writable to descend one level.
                    key64.CreateSubKey("SysazoAuditor Suite");

                    RegistryKey key641 = key64.OpenSubKey("SysazoAuditor Suite", true);
                    key641.CreateSubKey("SysazoAuditor Suite");

                    RegistryKey key642 = key641.OpenSubKey("SysazoAuditor Suite", true);
                    key642.CreateSubKey("UCEDT");

                    RegistryKey key643 = key642.OpenSubKey("UCEDT", true);
                    key643.SetValue(strKeyName, strKeyValue);
                }
                else
                {
                    RegistryKey key32 = Registry.LocalMachine.OpenSubKey(@"Software", true);
                    key32.CreateSubKey("SysazoAuditor Suite");

                    RegistryKey key321 = key32.OpenSubKey("SysazoAuditor Suite", true);
                    key321.CreateSubKey("SysazoAuditor Suite");

                    RegistryKey key322 = key321.OpenSubKey("SysazoAuditor Suite", true);
                    key322.CreateSubKey("UCEDT");

                    RegistryKey key323 = key322.OpenSubKey("UCEDT", true);
                    key323.SetValue(strKeyName, strKeyValue);
                }
            }
            catch (Exception)
            {
            }

            // Returns true even when opening HKLM for writing or any later step threw, so the
            // result does not tell callers whether the value was stored.
            return true;
        }

        /// <summary>
        /// Reads the value that WriteStatusintoRegistry writes. A missing key or value causes a
        /// null reference at the next OpenSubKey or ToString, which the catch turns into "".
        /// Callers therefore cannot tell a missing value from an empty one.
        /// </summary>
        public static string ReadStatusFromRegistry(string strKeyName)
        {
            string strKeyValue = "";
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    RegistryKey key64 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", true);
                    RegistryKey key641 = key64.OpenSubKey("SysazoAuditor Suite");
                    RegistryKey key642 = key641.OpenSubKey("SysazoAuditor Suite");
                    RegistryKey key643 = key642.OpenSubKey("UCEDT");
                    strKeyValue = key643.GetValue(strKeyName).ToString();
                }
                else
                {
                    RegistryKey key32 = Registry.LocalMachine.OpenSubKey(@"Software", true);
                    RegistryKey key321 = key32.OpenSubKey("SysazoAuditor Suite");
                    RegistryKey key322 = key321.OpenSubKey("SysazoAuditor Suite");
                    RegistryKey key323 = key322.OpenSubKey("UCEDT");
                    strKeyValue = key323.GetValue(strKeyName).ToString();
                }
            }
            catch (Exception)
            {
            }
            return strKeyValue;
        }

        /// <summary>
        /// Returns true when support counts as expired. It reads one number from LCILPEL.txt and
        /// one from MSCilpel.txt, both decoded with SysazoEncryption, and weighs them against
        /// licenseAccessor.SupportExpiryTicks(). A zero, unparsable or absent number counts as
        /// expired. Where the date is checked and found still ahead, the LCILPEL value is
        /// re-encoded and written toward MSCilpel.txt.
        /// </summary>
        public static bool GetIfSupportExpired(LicenseAccessor licenseAccessor)
        {
            bool bIsSupportExpired = false;
            string sExePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string sTextFilePath = sExePath + "\\" + "LCILPEL" + ".txt";
            double nTextFileValue = 0;
            string dExpiryDateValue = "";
            if (File.Exists(sTextFilePath))
            {
                bool initialRead = false;
                string[] lines = File.ReadAllLines(sTextFilePath, Encoding.Unicode);
                foreach (string line in lines)
                {
                    // Lines are ignored until one contains "CILPEL". Every later line is decoded
                    // and parsed, so the last such line sets both the number and the text written
                    // back later.
                    if (line.Contains("CILPEL"))
                    {
                        initialRead = true;
                    }
                    else if (initialRead)
                    {
                        char[] charsToTrim = { '\r', '\n', ' ' };
                        string sLine = line.Trim(charsToTrim);
                        dExpiryDateValue = SysazoEncryption.DecryptString(sLine);
                        // A failed parse leaves 0, which later counts as expired. The NaN and
                        // infinity check maps those values to 0 as well, so they cannot pass as
                        // non-zero.
                        Double.TryParse(dExpiryDateValue, NumberStyles.Number, CultureInfo.InvariantCulture, out nTextFileValue);
                        if (Double.IsNaN(nTextFileValue) || Double.IsInfinity(nTextFileValue))
                        {
                            nTextFileValue = 0;
                        }
                    }
                }
            }
            string sTextFilePath1 = sExePath + "\\" + "MSCilpel" + ".txt";
            double nTextFileValue1 = 0;
            if (File.Exists(sTextFilePath1))
            {
                // Only the first line of MSCilpel.txt is used because of the break below. An empty
                // file leaves the value at 0, which counts as expired.
                string[] lines = File.ReadAllLines(sTextFilePath1, Encoding.Unicode);
                foreach (string line in lines)
                {
                    char[] charsToTrim = { '\r', '\n', ' ' };
                    string sOutput = line.Trim(charsToTrim);
                    sOutput = SysazoEncryption.DecryptString(sOutput);
                    Double.TryParse(sOutput, NumberStyles.Number, CultureInfo.InvariantCulture, out nTextFileValue1);
                    if (Double.IsNaN(nTextFileValue1) || Double.IsInfinity(nTextFileValue1))
                    {
                        nTextFileValue1 = 0;
                    }
                    break;
                }
            }
            // Without MSCilpel.txt the support date decides first: if it is past, support is
            // expired. Otherwise a zero LCILPEL value means expired. Otherwise the value is saved
            // to MSCilpel.txt, which makes later calls take the comparison branch.
            if (!File.Exists(sTextFilePath1))
            {
                DateTime tSystemDateTime = new DateTime(licenseAccessor.SupportExpiryTicks());

                // Positive hours means the current local time is after the expiry moment built
                // from the ticks. Ticks outside DateTime's range throw, and the exception reaches
                // the caller.
                var nHrss = DateTime.Now.Subtract(tSystemDateTime).TotalHours;
                if (nHrss > 0)
                {
                    bIsSupportExpired = true;
                }
                else if (nTextFileValue == 0)
                {
                    bIsSupportExpired = true;
                }
                else
                {
                    // dExpiryDateValue is the decoded text of the last LCILPEL line, so
                    // MSCilpel.txt ends up holding that same text in encoded form.
                    string encryptedText = SysazoEncryption.EncryptString(dExpiryDateValue);

                   string pThreadingReadPath = sExePath + "\\Temp";
                    if (!Directory.Exists(pThreadingReadPath))
                    {
                        Directory.CreateDirectory(pThreadingReadPath);
                    }
                    try
                    {
                        string sReadAndWriteTime = sExePath + "\\Temp" + "\\MSCilpel" + ".txt";
                        string sReadWriteTime = sExePath + "\\" + "MSCilpel" + ".txt";
                        // The text is written to Temp first and then copied into place. File.Copy
                        // with overwrite false throws when the target already exists. The catch
                        // only removes the Temp copy, and the method still returns false.
                        File.WriteAllText(sReadAndWriteTime, encryptedText, Encoding.Unicode);
                        File.Copy(sReadAndWriteTime, sReadWriteTime, false);
                        File.Delete(sReadAndWriteTime);
                    }
                    catch
                    {
                        if (File.Exists(sExePath + "\\Temp" + "\\MSCilpel" + ".txt"))
                        {
                            File.Delete(sExePath + "\\Temp" + "\\MSCilpel" + ".txt");
                        }
                    }
                }
            }
            else
            {
                // With both files present, a zero in either one means expired.
                if (nTextFileValue1 == 0)
                {
                    bIsSupportExpired = true;
                }
                else if (nTextFileValue == 0)
                {
                    bIsSupportExpired = true;
                }
                else
                {
                    // The support date is consulted only when the LCILPEL value is greater, for
                    // example 20 against 15. With 15 against 20, or with equal values, the method
                    // returns false without reading the ticks.
                    if (nTextFileValue > nTextFileValue1)
                    {
                        DateTime tSystemDateTime = new DateTime(licenseAccessor.SupportExpiryTicks());
                        var nHrss = DateTime.Now.Subtract(tSystemDateTime).TotalHours;
                        if (nHrss > 0)
                        {
                            bIsSupportExpired = true;
                        }
                        else
                        {
                            string encryptedText = SysazoEncryption.EncryptString(dExpiryDateValue);

                            string sThreadingReadPath = sExePath + "\\Temp";
                            if (!Directory.Exists(sThreadingReadPath))
                            {
                                Directory.CreateDirectory(sThreadingReadPath);
                            }
                            try
                            {
                                string sReadAndWriteTime = sExePath + "\\Temp" + "\\MSCilpel" + ".txt";
                                string sReadWriteTime = sExePath + "\\" + "MSCilpel" + ".txt";
                                File.WriteAllText(sReadAndWriteTime, encryptedText, Encoding.Unicode);
                                File.Copy(sReadAndWriteTime, sReadWriteTime, false);
                                File.Delete(sReadAndWriteTime);
                            }
                            catch
                            {
                                if (File.Exists(sExePath + "\\Temp" + "\\MSCilpel" + ".txt"))
                                {
                                    File.Delete(sExePath + "\\Temp" + "\\MSCilpel" + ".txt");
                                }
                            }
                        }
                    }
                }
            }
            return bIsSupportExpired;
        }

        /// <summary>
        /// Performs the same lookup as the single-argument overload, but under a caller-chosen
        /// subkey instead of UCEDT. Any failure again yields "".
        /// </summary>
        public static string ReadStatusFromRegistry(string strKeyName, string strSubKeyName)
        {
            string strKeyValue = "";
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    RegistryKey key64 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", true);
                    RegistryKey key641 = key64.OpenSubKey("SysazoAuditor Suite");
                    RegistryKey key642 = key641.OpenSubKey("SysazoAuditor Suite");
                    RegistryKey key643 = key642.OpenSubKey(strSubKeyName);
                    strKeyValue = key643.GetValue(strKeyName).ToString();
                }
                else
                {
                    RegistryKey key32 = Registry.LocalMachine.OpenSubKey(@"Software", true);
                    RegistryKey key321 = key32.OpenSubKey("SysazoAuditor Suite");
                    RegistryKey key322 = key321.OpenSubKey("SysazoAuditor Suite");
                    RegistryKey key323 = key322.OpenSubKey(strSubKeyName);
                    strKeyValue = key323.GetValue(strKeyName).ToString();
                }
            }
            catch (Exception)
            {
            }
            return strKeyValue;
        }

        public static string GetLicenseInfo(string component, Int64 nEnabledUebaUsers = 0)
        {
            component = TranslateComponentName(component);

            string sConnectionStatus = "";
            string sErrMsg = null;
            sConnectionStatus = ReadStatusFromRegistry(component + "_Stat", "LCILPEL");
            if (sConnectionStatus != "")
            {
                sConnectionStatus = SysazoEncryption.DecryptString(sConnectionStatus);
            }

            // Only a status that decodes to exactly "FALSE" returns null. Any other status,
            // including a missing one, returns the decoded "_Err" value, which is "" when that
            // value is missing.
            if (sConnectionStatus != "FALSE")
            {
                sErrMsg = SysazoEncryption.DecryptString(ReadStatusFromRegistry(component + "_Err", "LCILPEL"));
            }

            return sErrMsg;
        }

        /// <summary>
        /// Sums per-domain user counts. For each top-level folder beside the executable whose name
        /// ends in "(SharePoint Online)" and that contains "&lt;domain&gt;(SharePoint Online).dat",
        /// it reads SPUserCount from the matching LicInfo registry key, decodes it with
        /// DecyptString and adds it to the total. Each step is written to LogManager.
        /// </summary>
        private static Int64 GetAddedSharePointOnlineUsers()
        {
            Int64 nTotalUserCount = 0;

            try
            {
                string[] arrayDir = Directory.EnumerateDirectories(ExecutionPath).ToArray();
                foreach (var strDomain in arrayDir)
                {
                    if (strDomain.EndsWith("(SharePoint Online)"))
                    {
                        LogManager.AddLog(strDomain);
                        // The domain is the last path segment without the suffix: a folder
                        // "...\example.com(SharePoint Online)" gives "example.com".
                        string strDomainName = strDomain.Substring(strDomain.LastIndexOf("\\") + 1).Replace("(SharePoint Online)", "");
                        string[] arrayFiles = Directory.GetFiles(strDomain);
                        string strInfoFile = strDomain + @"\" + strDomainName + "(SharePoint Online)" + ".dat";
                        // GetFiles returns full paths, so this is an exact, case-sensitive
                        // comparison against the built path.
                        if (!arrayFiles.Contains(strInfoFile))
                        {
                            continue;
                        }

                        string strRegistyKey = RegistryDefaultKey + @"\SpOnlineDomainsList\https://" + strDomainName + @"\LicInfo";
                        LogManager.AddLog(strRegistyKey);
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strRegistyKey))
                        {
                            // A missing key or value throws here. The single catch around the loop
                            // then ends the scan, and the method returns the sum gathered so far.
                            string decryptedValue = DecyptString(key.GetValue("SPUserCount").ToString());
                            Int64 UserCount = 0;
                            LogManager.AddLog(decryptedValue);
                            Int64.TryParse(decryptedValue, NumberStyles.Number, CultureInfo.InvariantCulture, out UserCount);
                            nTotalUserCount = nTotalUserCount + UserCount;
                        }
                    }
                }
                LogManager.AddLog("Total Used License : " + nTotalUserCount.ToString());
            }
            catch
            {
            }

            return nTotalUserCount;
        }

        /// <summary>
        /// Uses the same folder scan as GetAddedSharePointOnlineUsers with the "(Exchange Online)"
        /// suffix. It sums strMBSPCount from each domain's MailboxesToAudit key.
        /// </summary>
        private static Int64 GetAddedExchangeOnlineUsers()
        {
            Int64 nTotalUserCount = 0;

            try
            {
                string[] arrayDir = Directory.EnumerateDirectories(ExecutionPath).ToArray();
                foreach (var strDomain in arrayDir)
                {
                    if (strDomain.EndsWith("(Exchange Online)"))
                    {
                        string strDomainName = strDomain.Substring(strDomain.LastIndexOf("\\") + 1).Replace("(Exchange Online)", "");
                        string[] arrayFiles = Directory.GetFiles(strDomain);
                        string strInfoFile = strDomain + @"\" + strDomainName + "(Exchange Online)" + ".dat";
                        if (!arrayFiles.Contains(strInfoFile))
                        {
                            continue;
                        }

                        string strRegistyKey = RegistryDefaultKey + @"\ExchOnlineDomainsList\" + strDomainName + @"\MailboxesToAudit";
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strRegistyKey))
                        {
                            // Unlike the other counters, this value is parsed as stored, without
                            // DecyptString.
                            string decryptedValue = key.GetValue("strMBSPCount").ToString();
                            Int64 UserCount = 0;
                            Int64.TryParse(decryptedValue, NumberStyles.Number, CultureInfo.InvariantCulture, out UserCount);
                            nTotalUserCount = nTotalUserCount + UserCount;
                        }
                    }
                }
            }
            catch
            {
            }

            return nTotalUserCount;
        }

        /// <summary>
        /// Counts folders beside the executable whose name ends in "(SharePoint)" and that contain
        /// info_SP.dat. Each such folder counts as one, with no registry lookup.
        /// </summary>
        private static Int64 GetAddedSharePointServers()
        {
            Int64 nTotalUserCount = 0;

            try
            {
                string[] arrayDir = Directory.EnumerateDirectories(ExecutionPath).ToArray();
                foreach (var strSites in arrayDir)
                {
                    if (strSites.EndsWith("(SharePoint)"))
                    {
                        string strSitesName = strSites.Substring(strSites.LastIndexOf("\\") + 1).Replace("(SharePoint)", "");
                        string[] arrayFiles = Directory.GetFiles(strSites);
                        string strInfoFile = strSites + @"\" + "info_SP" + ".dat";
                        if (!arrayFiles.Contains(strInfoFile))
                        {
                            continue;
                        }

                        nTotalUserCount = nTotalUserCount + 1;
                    }
                }
            }
            catch
            {
            }

            return nTotalUserCount;
        }

        /// <summary>
        /// Reads and decodes User_Count under ActLogs\AWS S3\LicInfo. The key is opened with
        /// full-control rights, so without those rights, or when the key or value is missing, the
        /// result is 0.
        /// </summary>
        private static Int64 GetAWSS3Users()
        {
            Int64 nUserCount = 0;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryDefaultKey + @"\ActLogs\AWS S3" + @"\LicInfo", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    string decryptedValue = DecyptString(key.GetValue("User_Count").ToString());
                    Int64 UserCount = 0;
                    Int64.TryParse(decryptedValue, NumberStyles.Number, CultureInfo.InvariantCulture, out UserCount);
                    nUserCount = nUserCount + UserCount;

                    key.Close();
                    key.Dispose();
                }
            }
            catch
            {

            }

            return nUserCount;
        }

        /// <summary>
        /// Treats every top-level folder beside the executable that contains info.dat as a
        /// directory name. It adds the enabled-user count that GetADUserFromRegistry finds for each
        /// one.
        /// </summary>
        private static Int64 GetAddedAdUserCount()
        {
            Int64 nTotalUserCount = 0;

            try
            {
                IEnumerable<string> arrayADDir = Directory.EnumerateDirectories(ExecutionPath, "*.*", SearchOption.TopDirectoryOnly);
                String strDomainName = String.Empty;

                bool isWow = Environment.Is64BitOperatingSystem;

                foreach (var strDomain in arrayADDir)
                {
                    string[] arrayFiles = Directory.GetFiles(strDomain);
                    string strInfoFile = strDomain + @"\" + "info" + ".dat";
                    if (!arrayFiles.Contains(strInfoFile))
                    {
                        continue;
                    }

                    strDomainName = strDomain.Substring(strDomain.LastIndexOf("\\") + 1);
                    nTotalUserCount = nTotalUserCount + GetADUserFromRegistry(strDomainName);
                }
            }
            catch
            {
            }

            return nTotalUserCount;
        }

        /// <summary>
        /// Reads EnabledUsr from the "&lt;name&gt;_EnabledUsr" key and decodes it. A missing key,
        /// missing value or unparsable text gives 0 without stopping the caller's loop.
        /// </summary>
        private static Int64 GetADUserFromRegistry(String activeDirectoryName)
        {
            Int64 nUserCount = 0;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryDefaultKey + "\\" + activeDirectoryName + "_EnabledUsr", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    Int64.TryParse(DecyptString(key.GetValue("EnabledUsr").ToString()), NumberStyles.Number, CultureInfo.InvariantCulture, out nUserCount);
                    key.Close();
                    key.Dispose();
                }
            }
            catch
            {

            }

            return nUserCount;
        }

        /// <summary>
        /// Decodes the registry counters. It reverses the text, reads two hex digits at a time,
        /// XORs each value with 9000 keeping the low byte, and turns that byte into a character
        /// through the system default code page. For example, "96" reverses to "69", 0x69 XOR 9000
        /// is 0x2341, and the low byte 0x41 gives 'A'.
        /// </summary>
        private static String DecyptString(string inputString)
        {
            try
            {
                String outputString = "";
                string strcom = "";
                foreach (char c in inputString.Reverse())
                {
                    strcom = strcom + c.ToString();
                }
                while (strcom.Length > 0)
                {
                    string bytes = strcom.Substring(0, 2);
                    strcom = strcom.Substring(2);
                    int value = Convert.ToInt32(Convert.ToInt64(bytes, 16));
                    value = value ^ 9000;
                    byte[] ibyte = { (byte)value };
                    // The byte is converted from the default ANSI code page to UTF-16, and only
                    // the first output byte is kept, which is the low byte of the character.
                    byte[] obyte = Encoding.Convert(Encoding.Default, Encoding.Unicode, ibyte);
                    outputString = outputString + Convert.ToChar(obyte[0]).ToString();
                }
                return outputString;
            }
            catch
            {
                // Odd-length or non-hex input throws in Substring or Convert, and the input is
                // then returned unchanged. Callers go on to parse that raw text.
                return inputString;
            }
        }

        /// <summary>
        /// On a 64-bit OS the suite key lives under Wow6432Node. The counter helpers build their
        /// registry paths on this property.
        /// </summary>
        private static string RegistryDefaultKey
        {
            get
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    return @"SOFTWARE\Wow6432Node\SysazoAuditor Suite\SysazoAuditor Suite";
                }
                return @"SOFTWARE\SysazoAuditor Suite\SysazoAuditor Suite";
            }
        }

        /// <summary>
        /// Returns the folder of the entry assembly, cut at the last backslash. The counters
        /// enumerate folders in this location.
        /// </summary>
        private static string ExecutionPath
        {
            get
            {
                string strExePath = Assembly.GetEntryAssembly().Location;
                return strExePath.Substring(0, strExePath.LastIndexOf("\\"));
            }
        }

        private static string AlterUrlToFileName(string urlString)
        {
            string strfilename = urlString;
            if (urlString.ToLower().Contains("://"))
            {
                strfilename = urlString.Substring(urlString.IndexOf("://") + 3);
            }
            strfilename = strfilename.Replace("/", "");
            return strfilename;
        }
    }
}
