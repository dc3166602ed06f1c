/*
 * Command-line entry point that dispatches on the first argument, compared case-insensitively.
 * DELETE removes the listed files. CHECK_LICENSE writes "True" or a license message to a result
 * file, choosing LicenseMgr or LBAgent depending on whether a particular platform executable sits
 * beside this one. The ENUM_* and EXCH_ONL_VALIDATION commands call validation and enumeration
 * code and report through result, .val and .log files. Arguments are read by position, and the
 * outer catch swallows any exception, including missing arguments, so the process then ends
 * without further output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace CleanUp
{
    class Program
    {
        static int m_nEnabledUebaUsers = 0;

        static void Main(string[] args)
        {
            try
            {
                if (args.Count() > 0)
                {
                    

                    if (args[0].ToUpper() == "DELETE")
                    {
                        // Waits two seconds before deleting. Deleting a missing file does not
                        // throw, but a locked or protected file does, and the outer catch then
                        // skips the remaining files.
                        Thread.Sleep(2000);
                        foreach (string strFile in args.Skip(1))
                        {
                            File.Delete(strFile);
                        }
                    }
                    else if (args[0].ToUpper() == "CHECK_LICENSE")
                    {
                        LogManager.AddLog("License Verification");

                        // args[1] is the component key and args[2] the result path. Fewer
                        // arguments throw, and no result file is written.
                        string strComponent = args[1];
                        string strResult = args[2];
                        LogManager.AddLog("Component " + strComponent);

                        // The UEBA component is reported as licensed without any lookup.
                        if (strComponent.ToLower() == "uebasoftware")
                        {
                            File.WriteAllText(strResult, "True");
                            return;
                        }


                        string sLicenseMessage = "";
                        if (File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "SysazoDataSecurityPlatform.exe"))
                        {
                            sLicenseMessage = LicenseMgr.GetLicenseInfo(strComponent, m_nEnabledUebaUsers);
                        }
                        else
                        {
                            sLicenseMessage = LBAgent.GetLicenseInfo(strComponent);
                        }

                        // Both sources signal a valid license with null or "", since LicenseMgr
                        // returns null for a "FALSE" status. Either becomes "True", and any other
                        // text is written as the message.
                        if (string.IsNullOrEmpty(sLicenseMessage))
                        {
                            File.WriteAllText(strResult, "True");
                        }
                        else
                        {
                            File.WriteAllText(strResult, sLicenseMessage);
                        }
                        // The log goes to "Lic_<component>" in the result file's folder only when
                        // an EnableLicenseLog file exists there. The result path must contain a
                        // backslash; otherwise Substring throws after the result has already been
                        // written.
                        if (File.Exists(strResult.Substring(0, strResult.LastIndexOf("\\")) + "\\" + "EnableLicenseLog"))
                        {
                            LogManager.WriteLogToFile(strResult.Substring(0, strResult.LastIndexOf("\\")) + "\\" + "Lic_" + strComponent);
                        }
                    }
                    else if (args[0].ToUpper() == "ENUM_SPO_CREDS")
                    {
                        string strAdminUrl = args[1];
                        string strSAUserName = args[2];
                        string strSAPassword = args[3];
                        string strResPath = args[4];
                        ShareAppOnline spaRecog = new ShareAppOnline();
                        // The log is written beside the result path only when something was
                        // logged.
                        spaRecog.ValidateSPOCredsMA(strAdminUrl, strSAUserName, strSAPassword, strResPath);
                        if (LogManager.m_strTotalLog.Length > 0)
                        {
                            LogManager.WriteLogToFile(strResPath + ".log");
                        }
                    }
                    else if (args[0].ToUpper() == "ENUM_SP_SITE_COLL")
                    {
                        string strAdminUrl = args[1];
                        string strSAUserName = args[2];
                        string strSAPassword = args[3];
                        string strResPath = args[4];
                        // args[5] must be an integer; otherwise Convert.ToInt32 throws and the
                        // outer catch ends the command.
                        int nEnumSite = Convert.ToInt32(args[5]);
                        ShareAppOnline spaRecog = new ShareAppOnline();
                        spaRecog.EnumSiteColl(strAdminUrl, strSAUserName, strSAPassword, strResPath, nEnumSite);
                        if (LogManager.m_strTotalLog.Length > 0)
                        {
                            LogManager.WriteLogToFile(strResPath + ".log");
                        }
                    }
                    else if (args[0].ToUpper() == "ENUM_OD_SITE_COLL")
                    {
                        Boolean bStatus = true;
                        string strAdminUrl = args[1];
                        string strSAUserName = args[2];
                        string strSAPassword = args[3];
                        string strResPath = args[4];
                        int nEnumSite = Convert.ToInt32(args[5]);

                        String strErrorMsg = String.Empty;

                        ShareAppOnline spaRecog = new ShareAppOnline();
                        bStatus = spaRecog.ValidateCredentials(true, strAdminUrl, strSAUserName, strSAPassword, "", ref strErrorMsg);
                        Boolean bIsValOrEnum = false;
                        // A result path containing "//LPODValidate" means validate only. User
                        // enumeration is skipped, and only the .val file reports the outcome.
                        if (strResPath.Contains("//LPODValidate"))
                        {
                            bIsValOrEnum = true;
                        }
                        if (!bStatus)
                        {
                            strErrorMsg = "Please validate the credentials." + "\r\n" + "Error: " + strErrorMsg;
                        }

                        if (bStatus && !bIsValOrEnum)
                        {
                            // Enumeration runs only after the credentials validate. If it fails,
                            // it replaces the error text and sets bStatus to false.
                            if (!(bStatus = spaRecog.GetAllOneDriveUsersAccounts(strAdminUrl, strSAUserName, strSAPassword, ref strErrorMsg, strResPath)))
                            {
                                strErrorMsg = "Failed to enumerate user accounts" + "\r\n" + "Error: " + strErrorMsg;
                            }
                            if (bStatus)
                            {
                                if (LogManager.m_strTotalLog.Length > 0)
                                {
                                    LogManager.WriteLogToFile(strResPath + ".log");
                                }
                            }
                        }

                        string strValidateMsg = "";
                        if (bStatus)
                        {
                            strValidateMsg = "1";
                        }
                        else
                        {
                            // CR and LF become <SL_R> and <SL_N> so the error stays on one line
                            // inside <ERR>…</ERR>. Success writes "1" instead.
                            strErrorMsg = strErrorMsg.Replace("\r", "<SL_R>");
                            strErrorMsg = strErrorMsg.Replace("\n", "<SL_N>");
                            strValidateMsg = "<ERR>" + strErrorMsg + "</ERR>";
                        }

                        try
                        {
                            // Only IOException is ignored here; other failures reach the outer
                            // catch.
                            File.WriteAllText(strResPath + ".val", strValidateMsg);
                        }
                        catch (System.IO.IOException)
                        {

                        }
                    }
                    else if (args[0].ToUpper() == "EXCH_ONL_VALIDATION")
                    {
                        String sErrorMsg = String.Empty;

                        string strSAUserName = args[1];
                        string strSAPassword = args[2];
                        string strDomainName = args[3];
                        string strResPath = args[4];
                        int nEnumSite = Convert.ToInt32(args[5]);
                        bool bValidationSuccess = false;

                        bValidationSuccess = SysazoExchMailboxPerm.ExchOnlineConn.Validation(strSAUserName, strSAPassword, strDomainName, ref sErrorMsg);

                        // The result file is overwritten with a single "true" or "false" line. On
                        // failure the error text is also logged to <result>.log.
                        using (StreamWriter ofile = new StreamWriter(strResPath, false))
                        {
                            if (bValidationSuccess)
                            {
                                ofile.WriteLine("true");
                            }
                            else
                            {
                                ofile.WriteLine("false");
                                LogManager.AddLog(sErrorMsg);
                                LogManager.WriteLogToFile(strResPath + ".log");
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
