using System;
using System.Configuration;
using System.Net;

namespace SysazoExchMailboxPerm
{
    public static class ExchOnlineConn
    {
        /// <summary>
        /// Signs in to Exchange Online's remote endpoint (app setting ExchOnlineUri) with the user
        /// name and password; the domain is not part of the sign-in.
        /// </summary>
        public static bool Validation(string strUserName, string strPassword, string strDomainName, ref string strErrorMsg)
        {
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["ExchOnlineUri"]);
                request.Credentials = new NetworkCredential(strUserName, strPassword);
                using (request.GetResponse())
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                strErrorMsg = ex.Message;
                return false;
            }
        }
    }
}
