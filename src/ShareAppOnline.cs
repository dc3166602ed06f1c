/*
 * Checks SharePoint credentials and writes site collection URLs or OneDrive URLs, one per line, to
 * a text file that is overwritten on each call. ValidateSPOMA and EnumSiteColl take an nType code
 * and pass on to ValidateSPOCredsMA and GetAllSiteCollectionOnline only when it is 1.
 * GetAllOneDriveUsersAccounts builds one authenticated ClientContext, finds account names with
 * GetUserAccountNames and turns them into OneDrive URLs with GetUserOD4BSites. ValidateCredentials
 * checks a login against either an on-premises or an online site and reports failure through a ref
 * string. Errors are logged through LogManager or returned as a message, not thrown.
 */
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Search;
using Microsoft.SharePoint.Client.Search.Query;
using Microsoft.SharePoint.Client.UserProfiles;
using SPAuditCS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;

namespace CleanUp
{
    class ShareAppOnline
    {
        /// <summary>
        /// Only nType 1 runs a check; any other value returns false without touching the file, and
        /// an exception is logged and also gives false.
        /// </summary>
        public bool ValidateSPOMA(string str_AdminUrl, string str_Username, string str_Password, string strFilePath, int nType)
        {
            bool bResult = false;
            try
            {

                if (nType == 1)
                {
                    bResult = ValidateSPOCredsMA(str_AdminUrl, str_Username, str_Password, strFilePath);
                }
            }
            catch (Exception ex)
            {
                LogManager.AddLog(ex.Message);
                return bResult;
            }
            return bResult;
        }
        /// <summary>
        /// nType 1 writes the site list, 2 only logs a note, and any other value does nothing.
        /// </summary>
        public void EnumSiteColl(string str_AdminUrl, string str_Username, string str_Password, string strFilePath, int nType)
        {
            try
            {

                if (nType == 1)
                {
                    GetAllSiteCollectionOnline(str_AdminUrl, str_Username, str_Password, strFilePath);

                }
                else if (nType == 2)
                {
                    LogManager.AddLog("\nHandler2 not in use");
                }
            }
            catch (Exception ex)
            {
                LogManager.AddLog(ex.Message);
            }
        }

        public bool ValidateSPOCredsMA(string str_adminUrl, string str_username, string str_password, string strFilePath)
        {
            bool bResult = false;
            try
            {
                // Opening with append false empties the file first, so it ends up holding just the
                // result line; if the file cannot be opened, the outer catch logs and returns
                // false.
                using (StreamWriter stream_Obj = new StreamWriter(strFilePath, false))
                {
                    try
                    {
                        // If the check throws, bResult is still false, so the inner catch writes
                        // "Credentials failed" and returns false.
                        bResult = new CSpAudit().IsvalidCredentialsMA(str_username, str_password, str_adminUrl);
                        if (bResult)
                        {
                            stream_Obj.WriteLine("Credentials success");
                        }
                        else
                        {
                            stream_Obj.WriteLine("Credentials failed");
                        }
                        stream_Obj.Dispose();
                    }
                    catch (Exception ex)
                    {
                        LogManager.AddLog(ex.Message + "catch_ValidateSPOCredsMA");
                        stream_Obj.WriteLine("Credentials failed");
                        stream_Obj.Dispose();
                        return bResult;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.AddLog(ex.Message);
                return bResult;
            }
            return bResult;
        }
        /// <summary>
        /// Failures are only logged, so the caller cannot tell an empty tenant from an error, and
        /// the file may be left empty or partly written.
        /// </summary>
        public void GetAllSiteCollectionOnline(string str_adminUrl, string str_username, string str_password, string strFilePath)
        {
            try
            {
                // The OR adds TLS 1.2 to the enabled protocols for the whole process without
                // removing any already set.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (StreamWriter stream_Obj = new StreamWriter(strFilePath, false))
                {
                    using (ClientContext ctx = new ClientContext(str_adminUrl))
                    {
                        // SharePointOnlineCredentials takes the password as a SecureString, so it
                        // is copied in one character at a time.
                        SecureString passWord = new SecureString();
                        foreach (char c in str_password.ToCharArray())
                        {
                            passWord.AppendChar(c);
                        }

                        str_password = "";
                        SharePointOnlineCredentials csom_Credential = new SharePointOnlineCredentials(str_username, passWord);
                        ctx.Credentials = csom_Credential;
                        Tenant csom_Tenant = new Tenant(ctx);

                        #region sharepoint
                        // Each call with includeDetail true fetches one batch of site properties,
                        // from start index "0" on, until no next start index comes back.
                        string strStartIndex = "0";
                        do
                        {
                            SPOSitePropertiesEnumerable csom_SiteProperties = csom_Tenant.GetSitePropertiesFromSharePoint(strStartIndex, true);
                            ctx.Load(csom_SiteProperties);
                            ctx.ExecuteQuery();

                            foreach (SiteProperties csom_SPOSite in csom_SiteProperties)
                            {
                                stream_Obj.WriteLine(csom_SPOSite.Url);

                            }
                            // A null or empty next index ends the loop after the last batch.
                            strStartIndex = csom_SiteProperties.NextStartIndexFromSharePoint;
                        } while (!string.IsNullOrEmpty(strStartIndex));
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.AddLog(ex.Message);
            }
        }

        public string m_strError = "";

        /// <summary>
        /// With bcheckOnline false, the login uses Windows credentials with the domain; with true,
        /// it uses SharePoint Online credentials and the domain is ignored. True means one query
        /// against the site succeeded; otherwise the exception message goes into objErrorMsg and
        /// the context is disposed on both paths.
        /// </summary>
        public bool ValidateCredentials(bool bcheckOnline, string siteUrl, string username, string password, string domain, ref string objErrorMsg)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            ClientContext clientContext = null;

            if (bcheckOnline == false)
            {
                try
                {
                    //// On Premise
                    clientContext = new ClientContext(siteUrl);
                    NetworkCredential credentials = new NetworkCredential(username, password, domain);
                    clientContext.Credentials = credentials;
                    clientContext.AuthenticationMode = ClientAuthenticationMode.Default;
                    // Adding Handler to refuse forms based authentication.
                    clientContext.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(clientContext_ExecutingWebRequest);
                    Web web = clientContext.Web;
                    clientContext.Load(web);
                    // A timeout of -1 removes the request time limit, so a slow server makes
                    // ExecuteQuery wait rather than fail.
                    clientContext.RequestTimeout = -1;
                    clientContext.ExecuteQuery();

                    clientContext.Dispose();
                    return true;
                }
                catch (Exception ex)
                {
                    objErrorMsg = ex.Message;
                    clientContext?.Dispose();
                    return false;
                }
            }
            else
            {
                try
                {
                    //// Online
                    clientContext = new ClientContext(siteUrl);
                    var passWord = new SecureString();
                    foreach (char c in password.ToCharArray())
                        passWord.AppendChar(c);
                    clientContext.AuthenticationMode = ClientAuthenticationMode.Default;
                    SharePointOnlineCredentials sharePointOnlineCredentials = new SharePointOnlineCredentials(username,
                        passWord);
                    clientContext.Credentials = sharePointOnlineCredentials;
                    // These three loads are queued and sent in the single round trip below, so any
                    // authentication failure throws there and lands in the catch.
                    clientContext.Load(clientContext.Web, w => w.ServerRelativeUrl);
                    clientContext.Load(clientContext.Site.RootWeb, w => w.Id, w => w.Url);
                    clientContext.Load(clientContext.Web, w => w.Id);
                    clientContext.RequestTimeout = -1;
                    clientContext.ExecuteQuery();

                    clientContext.Dispose();
                    return true;
                }
                catch (Exception ex)
                {
                    objErrorMsg = ex.Message;
                    clientContext?.Dispose();
                    return false;
                }
            }
        }
        /// <summary>
        /// Runs before each web request the context sends; the catch rethrows, so a failure to add
        /// the header still stops the request.
        /// </summary>
        public void clientContext_ExecutingWebRequest(object sender, WebRequestEventArgs e)
        {
            try
            {

                e.WebRequestExecutor.WebRequest.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true even when no OneDrive URLs are found; any failure in the search or profile
        /// lookups returns false with the message, after the file has already been emptied.
        /// </summary>
        public bool GetAllOneDriveUsersAccounts(string str_adminUrl, string str_username, string str_password, ref string objErrorMsg, string strFilePath)
        {
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                using (StreamWriter stream_Obj = new StreamWriter(strFilePath, false))
                {
                    using (ClientContext ctx = new ClientContext(str_adminUrl))
                    {
                        var passWord = new System.Security.SecureString();
                        foreach (char c in str_password.ToCharArray())
                            passWord.AppendChar(c);

                        SharePointOnlineCredentials csom_Credential = new SharePointOnlineCredentials(str_username, passWord);
                        ctx.Credentials = csom_Credential;

                        //// Get list of user account names
                        List<string> lstAllAccountNames = GetUserAccountNames(ctx);

                        string mySiteHostUrl = str_adminUrl.Replace("admin", "my");
                        mySiteHostUrl = mySiteHostUrl.Trim();
                        mySiteHostUrl = mySiteHostUrl.TrimEnd('/');
                        IEnumerable<string> oneDriveUrls = GetUserOD4BSites(mySiteHostUrl, ctx, lstAllAccountNames);
                        foreach (string oneDriveUrl in oneDriveUrls)
                        {
                            stream_Obj.WriteLine(oneDriveUrl);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objErrorMsg = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the account names of all user profiles found by the people search.
        /// </summary>
        public List<string> GetUserAccountNames(ClientContext clientContext)
        {
            //// Get User Profiles
            KeywordQuery query = new KeywordQuery(clientContext);
            query.QueryText = "*";
            query.SourceId = new Guid("B09A7990-05EA-4AF9-81EF-EDFAB16C4E31");
            query.SelectProperties.Add("AccountName");
            // Required if sourceid used above   
            query.BypassResultTypes = true;
            ClientResult<ResultTableCollection> resultTable;
            List<string> userAccountNames = new List<string>();
            // The search returns a page of rows at a time, so pages are read from the next start
            // row on until all TotalRows are read or a page is empty; an empty result gives an
            // empty list and no OneDrive lines are written.
            do
            {
                // Starting at the count already collected moves each page past the rows read so
                // far, e.g. after a first page of 500 rows the next query starts at row 500.
                query.StartRow = userAccountNames.Count;
                resultTable = new SearchExecutor(clientContext).ExecuteQuery(query);
                // The search call only queues the query; this round trip runs it and fills
                // resultTable.Value.
                clientContext.ExecuteQuery();
                // Only the first result table holds the people rows; an empty table or no rows
                // adds nothing and also ends the loop.
                if (resultTable.Value.Count > 0 && resultTable.Value[0].RowCount > 0)
                {
                    foreach (IDictionary<string, object> row in resultTable.Value[0].ResultRows)
                    {
                        userAccountNames.Add(row["AccountName"].ToString());
                    }
                }
            } while (resultTable.Value.Count > 0 && resultTable.Value[0].RowCount > 0 && userAccountNames.Count < resultTable.Value[0].TotalRows);
            return userAccountNames;
        }

        /// <summary>
        /// Gets the Onedrive URLs for the user account names passed
        /// </summary>
        /// <param name="mySiteHostUrl">OneDrive for Business MySiteHost URL (the admin url with 'admin' replaced by 'my')</param>
        public List<string> GetUserOD4BSites(string mySiteHostUrl, ClientContext clientContext, List<string> accountNames)
        {
            // Each account costs its own round trip, so the time grows with the number of
            // profiles.
            List<string> oneDriveforBusinessSites = new List<string>();
            foreach (string accountName in accountNames)
            {
                ClientResult<string> profileLocation = new PeopleManager(clientContext).GetUserProfilePropertyFor(accountName, "PersonalSpace");
                clientContext.ExecuteQuery();
                if (profileLocation.Value.Contains("/personal/"))
                {
                    oneDriveforBusinessSites.Add(mySiteHostUrl + profileLocation.Value);
                }
            }
            return oneDriveforBusinessSites;
        }
    }
}
