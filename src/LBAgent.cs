/*
 * Looks up a license message for a component in an encoded data file beside the executing
 * assembly. ParseComponentName first maps the component key to a display name. GetLicenseInfo then
 * decodes each "<BR>"-separated entry with SysazoEncryption.DecryptString and returns the message
 * stored against that name. It returns a fixed message instead when the file is missing or an
 * entry is malformed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace CleanUp
{
    class LBAgent
    {
        /// <summary>
        /// Keys not listed in the switch are returned unchanged. The later name comparison is exact
        /// and case-sensitive, so the returned text must match the stored name character for
        /// character.
        /// </summary>
        private static string ParseComponentName(string strComponent)
        {
            string strName = strComponent;
            switch (strComponent)
            {
                case "LADCSOFTWARE":
                    strName = "Active Directory Cleaner";
                    break;
                case "LUPERSOFTWARE":
                    strName = "User Password Expiration Reminder";
                    break;
                case "FSASOFTWARE":
                    strName = "COMP01";
                    break;
                case "SHAREPOINTSOFTWARE":
                    strName = "COMP02";
                    break;
                case "SQLSOFTWARE":
                    strName = "SQL Server";
                    break;
                case "AD_GPSOFTWARE":
                    strName = "Active Directory & Group Policy";
                    break;
                case "EXCHANGESOFTWARE":
                    strName = "Exchange Server";
                    break;
                case "ExchangeOnlineSOFTWARE":
                    strName = "Exchange Online";
                    break;
                case "SharePointOnlineSOFTWARE":
                    strName = "COMP03";
                    break;
                case "AzureAdSOFTWARE":
                    strName = "Azure Active Directory";
                    break;
                case "OneDriveSOFTWARE":
                    strName = "OneDrive";
                    break;
                case "SkypeSOFTWARE":
                    strName = "Skype For Business";
                    break;
                case "DropboxSOFTWARE":
                    strName = "Dropbox";
                    break;
                case "AWSS3SOFTWARE":
                    strName = "AWS S3";
                    break;
                case "GSuiteSOFTWARE":
                    strName = "GSuite";
                    break;
                case "DdcSOFTWARE":
                    strName = "Data Discovery and Classification";
                    break;
                case "UebaSOFTWARE":
                    strName = "UEBA";
                    break;
            }
            return strName;
        }
        internal static string GetLicenseInfo(string strComponent)
        {
            string sErrMsg = "";
            strComponent = ParseComponentName(strComponent);
            string sCompValidationFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            sCompValidationFile += "\\LncInfo\\CompValidation.dat";
            if (File.Exists(sCompValidationFile))
            {
                // The file is read as UTF-16. An empty file still yields one empty entry, which
                // decodes to "" and so takes the malformed-entry branch below.
                string[] arrayActual = Regex.Split(File.ReadAllText(sCompValidationFile, Encoding.Unicode), "<BR>");
                foreach (string strComp in arrayActual)
                {
                    // Each entry decodes to "name:message", and only the part between the first
                    // and second colon is kept. A non-hex entry makes DecryptString throw, and
                    // that exception reaches the caller.
                    string[] arrayKeys = SysazoEncryption.DecryptString(strComp).Split(':');
                    if (arrayKeys.Count() > 1)
                    {
                        if (arrayKeys[0] != strComponent)
                        {
                            continue;
                        }

                        sErrMsg = arrayKeys[1];
                        break;
                    }
                    else
                    {
                        // This text is kept unless a later entry matches. With no match, the
                        // result is this text if any entry lacked a colon, otherwise "", which
                        // Program treats as licensed.
                        sErrMsg = "License information corrupt. Please verify connenctivity from central 'Sysazo Data Security platform' machine and try again in few minutes";
                    }
                }
            }
            else
            {
                sErrMsg = "License information missing. Please verify connenctivity from central 'Sysazo Data Security platform' machine and try again in few minutes";
            }



            return sErrMsg;
        }
    }
}
