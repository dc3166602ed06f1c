// Stand-in for the SharePoint client library (CSOM), which no registry here serves: only the
// members that CleanUp calls. ClientContext queues what Load and the query methods ask for, and
// ExecuteQuery sends each as an HTTP GET to <context URL>/_api/<what>, which the stand-in server
// in stubs/OnlineServer answers in plain text, a line an item (paged answers lead with a line of
// their own: the next start index or the total row count).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security;
using System.Text;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public enum ClientAuthenticationMode
    {
        Default,
        FormsAuthentication,
        Anonymous
    }

    public class SharePointOnlineCredentials : ICredentials
    {
        private readonly string m_strUserName;
        private readonly SecureString m_password;

        public SharePointOnlineCredentials(string username, SecureString password)
        {
            m_strUserName = username;
            m_password = password;
        }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return new NetworkCredential(m_strUserName, m_password);
        }
    }

    public class WebRequestExecutor
    {
        public HttpWebRequest WebRequest { get; internal set; }
    }

    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestExecutor WebRequestExecutor { get; internal set; }
    }

    public abstract class ClientObject
    {
        internal ClientObject(string strQuery)
        {
            Query = strQuery;
        }

        internal string Query { get; }
        internal abstract void Fill(string[] lines);
    }

    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }

    public class Web : ClientObject
    {
        internal Web(string strQuery) : base(strQuery)
        {
        }

        public Guid Id { get; private set; }
        public string Url { get; private set; }
        public string ServerRelativeUrl { get; private set; }

        internal override void Fill(string[] lines)
        {
            Id = new Guid(lines[0]);
            Url = lines[1];
            ServerRelativeUrl = lines[2];
        }
    }

    public class Site
    {
        public Web RootWeb { get; } = new Web("site/rootweb");
    }

    public class ClientContext : IDisposable
    {
        private readonly string m_strUrl;
        private readonly List<KeyValuePair<string, Action<string[]>>> m_queue = new List<KeyValuePair<string, Action<string[]>>>();

        public ClientContext(string webFullUrl)
        {
            m_strUrl = webFullUrl.TrimEnd('/');
        }

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;
        public ICredentials Credentials { get; set; }
        public ClientAuthenticationMode AuthenticationMode { get; set; }
        public int RequestTimeout { get; set; } = 180000;
        public Web Web { get; } = new Web("web");
        public Site Site { get; } = new Site();

        /// <summary>
        /// This stub ignores the retrieval expressions and always fetches every property the
        /// object's Fill reads, whereas CSOM loads only the properties those expressions name.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            AddQuery(clientObject.Query, clientObject.Fill);
        }

        internal void AddQuery(string strQuery, Action<string[]> fill)
        {
            m_queue.Add(new KeyValuePair<string, Action<string[]>>(strQuery, fill));
        }

        public void ExecuteQuery()
        {
            KeyValuePair<string, Action<string[]>>[] queries = m_queue.ToArray();
            m_queue.Clear();
            foreach (KeyValuePair<string, Action<string[]>> query in queries)
            {
                // This stub sends each queued query as its own HTTP GET to <url>/_api/<query>,
                // whereas CSOM batches all pending operations into one POST to its client.svc
                // ProcessQuery endpoint.
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(m_strUrl + "/_api/" + query.Key);
                request.Timeout = RequestTimeout;
                if (Credentials is SharePointOnlineCredentials onlineCredentials)
                {
                    NetworkCredential credential = onlineCredentials.GetCredential(request.RequestUri, "Basic");
                    // This stub sends SharePointOnlineCredentials as a plain Basic name and
                    // password on every request, whereas CSOM exchanges them for an authentication
                    // cookie.
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
                }
                else
                {
                    request.Credentials = Credentials;
                }
                ExecutingWebRequest?.Invoke(this, new WebRequestEventArgs { WebRequestExecutor = new WebRequestExecutor { WebRequest = request } });
                using (WebResponse response = request.GetResponse())
                using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    query.Value(reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
        }

        public void Dispose()
        {
            m_queue.Clear();
        }
    }
}

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public class SiteProperties
    {
        public string Url { get; internal set; }
    }

    public class SPOSitePropertiesEnumerable : ClientObject, IEnumerable<SiteProperties>
    {
        private readonly List<SiteProperties> m_sites = new List<SiteProperties>();

        internal SPOSitePropertiesEnumerable(string strQuery) : base(strQuery)
        {
        }

        public string NextStartIndexFromSharePoint { get; private set; }

        internal override void Fill(string[] lines)
        {
            // The first line is the next batch's start index, "-" after the last batch.
            NextStartIndexFromSharePoint = lines[0] == "-" ? null : lines[0];
            m_sites.Clear();
            m_sites.AddRange(lines.Skip(1).Select(strUrl => new SiteProperties { Url = strUrl }));
        }

        public IEnumerator<SiteProperties> GetEnumerator()
        {
            return m_sites.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Tenant
    {
        public Tenant(ClientContext context)
        {
        }

        public SPOSitePropertiesEnumerable GetSitePropertiesFromSharePoint(string startIndex, bool includeDetail)
        {
            return new SPOSitePropertiesEnumerable("sites?startIndex=" + Uri.EscapeDataString(startIndex) + "&includeDetail=" + includeDetail);
        }
    }
}

namespace Microsoft.SharePoint.Client.Search.Query
{
    public class ResultTable
    {
        public int RowCount { get; internal set; }
        public int TotalRows { get; internal set; }
        public IEnumerable<IDictionary<string, object>> ResultRows { get; internal set; }
    }

    public class ResultTableCollection : List<ResultTable>
    {
    }

    public class KeywordQuery
    {
        public KeywordQuery(ClientContext context)
        {
        }

        public string QueryText { get; set; }
        public Guid SourceId { get; set; }
        public List<string> SelectProperties { get; } = new List<string>();
        public bool BypassResultTypes { get; set; }
        public int StartRow { get; set; }
    }

    public class SearchExecutor
    {
        private readonly ClientContext m_context;

        public SearchExecutor(ClientContext context)
        {
            m_context = context;
        }

        public ClientResult<ResultTableCollection> ExecuteQuery(KeywordQuery query)
        {
            ClientResult<ResultTableCollection> result = new ClientResult<ResultTableCollection>();
            string[] selectProperties = query.SelectProperties.ToArray();
            m_context.AddQuery("search?querytext=" + Uri.EscapeDataString(query.QueryText) + "&sourceid=" + query.SourceId + "&select=" + Uri.EscapeDataString(string.Join(",", selectProperties)) + "&startrow=" + query.StartRow, lines =>
            {
                // The first line is the total row count; each further line is a row of the page:
                // the selected properties' values, tab-separated, in order.
                List<IDictionary<string, object>> rows = lines.Skip(1).Select(strLine => (IDictionary<string, object>)selectProperties
                    .Zip(strLine.Split('\t'), (strName, strValue) => new KeyValuePair<string, object>(strName, strValue))
                    .ToDictionary(pair => pair.Key, pair => pair.Value)).ToList();
                result.Value = new ResultTableCollection { new ResultTable { RowCount = rows.Count, TotalRows = int.Parse(lines[0]), ResultRows = rows } };
            });
            return result;
        }
    }
}

namespace Microsoft.SharePoint.Client.UserProfiles
{
    public class PeopleManager
    {
        private readonly ClientContext m_context;

        public PeopleManager(ClientContext context)
        {
            m_context = context;
        }

        public ClientResult<string> GetUserProfilePropertyFor(string accountName, string propertyName)
        {
            ClientResult<string> result = new ClientResult<string>();
            m_context.AddQuery("profile?account=" + Uri.EscapeDataString(accountName) + "&property=" + Uri.EscapeDataString(propertyName), lines => result.Value = string.Join("\n", lines));
            return result;
        }
    }
}
