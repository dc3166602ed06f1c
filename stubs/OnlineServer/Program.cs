// Stand-in server for SharePoint Online and Exchange Online, which can't be had here.
// Usage: OnlineServer.exe PORT TENANT_FILE. Listens on http://127.0.0.1:PORT/ and answers from the
// tenant file (a line an entry: "account NAME PASSWORD [PERSONAL_SPACE]" or "site URL"):
//   <web>/_api/web, <web>/_api/site/rootweb   Id, Url and ServerRelativeUrl of the web (each URL
//                                            is taken as its site collection's root)
//   <web>/_api/sites?startIndex=             a batch of the tenant's site collection URLs, after
//                                            the next batch's start index ("-" after the last)
//   <web>/_api/search?querytext=&select=&startrow=
//                                            the total row count, then a page of rows, a row an
//                                            account: the selected properties, tab-separated
//   <web>/_api/profile?account=&property=    one profile property (AccountName or PersonalSpace)
//   /powershell-liveid/                      Exchange Online's remote endpoint: the signed-in user
// Every request must carry a tenant account's name and password (Basic); else 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace OnlineServer
{
    class Program
    {
        // account name -> { password, PersonalSpace (may be missing) }
        static readonly Dictionary<string, string[]> m_accounts = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        static readonly List<string> m_sites = new List<string>();
        // Items in a batch of sites or a page of search rows; the real service pages too, with more.
        const int PageSize = 2;

        static void Main(string[] args)
        {
            foreach (string strLine in File.ReadAllLines(args[1]))
            {
                string[] parts = strLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 2 && parts[0] == "account")
                {
                    m_accounts[parts[1]] = parts.Skip(2).ToArray();
                }
                else if (parts.Length == 2 && parts[0] == "site")
                {
                    m_sites.Add(parts[1]);
                }
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    Console.WriteLine(ex.Message);
                }
                context.Response.Close();
            }
        }

        static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string strUser = SignedInUser(request.Headers["Authorization"]);
            if (strUser == null)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"stand-in tenant\"");
                return;
            }
            string strPath = request.Url.AbsolutePath;
            int nApi = strPath.IndexOf("/_api/");
            string strAnswer = null;
            if (strPath.TrimEnd('/') == "/powershell-liveid")
            {
                strAnswer = strUser;
            }
            else if (nApi >= 0)
            {
                string strWebPath = strPath.Substring(0, nApi);
                switch (strPath.Substring(nApi + 6))
                {
                    case "web":
                    case "site/rootweb":
                        byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(strWebPath.ToLowerInvariant()));
                        strAnswer = new Guid(hash) + "\n" + request.Url.GetLeftPart(UriPartial.Authority) + strWebPath + "\n" + (strWebPath == "" ? "/" : strWebPath);
                        break;
                    case "sites":
                        int nStart = int.Parse(request.QueryString["startIndex"]);
                        strAnswer = (nStart + PageSize < m_sites.Count ? (nStart + PageSize).ToString() : "-") + "\n" + string.Join("\n", m_sites.Skip(nStart).Take(PageSize));
                        break;
                    case "search":
                        string strText = request.QueryString["querytext"];
                        string[] select = request.QueryString["select"].Split(',');
                        List<string> rows = m_accounts.Keys
                            .Where(strName => strText == "*" || strName.IndexOf(strText, StringComparison.OrdinalIgnoreCase) >= 0)
                            .Select(strName => string.Join("\t", select.Select(strProperty => Property(strName, strProperty)))).ToList();
                        strAnswer = rows.Count + "\n" + string.Join("\n", rows.Skip(int.Parse(request.QueryString["startrow"])).Take(PageSize));
                        break;
                    case "profile":
                        strAnswer = Property(request.QueryString["account"], request.QueryString["property"]);
                        break;
                }
            }
            if (strAnswer == null)
            {
                response.StatusCode = 404;
                return;
            }
            byte[] body = Encoding.UTF8.GetBytes(strAnswer);
            response.ContentType = "text/plain; charset=utf-8";
            response.OutputStream.Write(body, 0, body.Length);
        }

        // The account whose name and password the Basic authorization carries, or null.
        static string SignedInUser(string strAuthorization)
        {
            if (strAuthorization == null || !strAuthorization.StartsWith("Basic "))
            {
                return null;
            }
            string strPair = Encoding.UTF8.GetString(Convert.FromBase64String(strAuthorization.Substring(6)));
            int nColon = strPair.IndexOf(':');
            string[] account;
            if (nColon < 0 || !m_accounts.TryGetValue(strPair.Substring(0, nColon), out account) || account[0] != strPair.Substring(nColon + 1))
            {
                return null;
            }
            return strPair.Substring(0, nColon);
        }

        static string Property(string strAccount, string strProperty)
        {
            string[] account = m_accounts[strAccount];
            switch (strProperty)
            {
                case "AccountName":
                    return strAccount;
                case "PersonalSpace":
                    return account.Length > 1 ? account[1] : "";
            }
            return "";
        }
    }
}
