/*
 * Checks a user name and password against an admin URL through ShareAppOnline.ValidateCredentials,
 * logs its error message when that returns false, and returns the result.
 */
using CleanUp;

namespace SPAuditCS
{
    class CSpAudit
    {
        public bool IsvalidCredentialsMA(string str_username, string str_password, string str_adminUrl)
        {
            string strErrorMsg = "";
            bool bResult = new ShareAppOnline().ValidateCredentials(true, str_adminUrl, str_username, str_password, "", ref strErrorMsg);
            if (!bResult)
            {
                LogManager.AddLog(strErrorMsg);
            }
            return bResult;
        }
    }
}
