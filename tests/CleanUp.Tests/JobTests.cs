/*
 * Tests that run CleanUp.exe as a separate mono process, one job per call, and check the files it
 * writes. Machine copies the executable, its config and the client library into a fresh folder,
 * and Run starts the program there and waits up to a minute. LocalJobTests cover deleting files
 * and licence checks read either from a data file or from the registry. OnlineJobTests share one
 * OnlineServer fixture, which starts OnlineServer.exe on a free local port with a fixed tenant
 * file. Those tests pass the fixture's URL to the SharePoint and Exchange jobs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CleanUp;
using Microsoft.Win32;
using Xunit;

namespace CleanUp.Tests
{
    // Runs CleanUp.exe as the platform does: a copy in a temp folder, started with mono and MONO_IOMAP=all.
    public class Machine
    {
        /// <summary>
        /// The GUID in the name gives every Machine a folder of its own, so files from one test do
        /// not show up in another.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cleanup-" + Guid.NewGuid().ToString("N"));

        public Machine()
        {
            Directory.CreateDirectory(Folder);
            // File.Copy throws if any of these files is missing from the test output folder, so a
            // missing file fails the test inside this constructor.
            foreach (string strFile in new[] { "CleanUp.exe", "CleanUp.exe.config", "Microsoft.SharePoint.Client.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strFile), Path.Combine(Folder, strFile));
            }
        }

        public string PathOf(string strName) => Path.Combine(Folder, strName);

        public void Run(params string[] args)
        {
            // Each argument is wrapped in double quotes, so paths with spaces stay whole. For
            // example, Run("DELETE", "/tmp/x/a.tmp") starts mono CleanUp.exe "DELETE"
            // "/tmp/x/a.tmp".
            ProcessStartInfo start = new ProcessStartInfo("mono", "CleanUp.exe \"" + string.Join("\" \"", args) + "\"") { WorkingDirectory = Folder, UseShellExecute = false };
            // MONO_IOMAP=all makes mono resolve backslash separators and case-mismatched names.
            // The tests depend on this, for example when they pass Folder + "\result.txt".
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // The exit code is not checked, so each test asserts on the files the run leaves
                // behind; a run longer than 60 seconds fails the test.
                Assert.True(process.WaitForExit(60000));
            }
        }

        public static Process Start(string strFileName, string strArguments)
        {
            // Standard output is redirected so that the caller can read the helper's startup line
            // and know it is ready.
            return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strFileName) + "\" " + strArguments) { UseShellExecute = false, RedirectStandardOutput = true });
        }
    }

    public class LocalJobTests
    {
        [Fact]
        public void DeleteRemovesEachFile()
        {
            Machine machine = new Machine();
            File.WriteAllText(machine.PathOf("a.tmp"), "a");
            File.WriteAllText(machine.PathOf("b.tmp"), "b");
            machine.Run("DELETE", machine.PathOf("a.tmp"), machine.PathOf("b.tmp"));
            Assert.False(File.Exists(machine.PathOf("a.tmp")));
            Assert.False(File.Exists(machine.PathOf("b.tmp")));
        }

        [Fact]
        public void AgentLicenseWritesTheComponentsMessageAndTheLog()
        {
            Machine machine = new Machine();
            Directory.CreateDirectory(machine.PathOf("LncInfo"));
            // The data file holds separately encrypted "Component:message" entries joined by <BR>,
            // written as UTF-16. The run is expected to pick the SQL Server entry for SQLSOFTWARE.
            File.WriteAllText(machine.PathOf("LncInfo/CompValidation.dat"), SysazoEncryption.EncryptString("Exchange Server:Exchange licence expired") + "<BR>" + SysazoEncryption.EncryptString("SQL Server:SQL licence expired"), Encoding.Unicode);
            // The empty EnableLicenseLog file, together with the data file, is expected to make
            // the run write the Lic_SQLSOFTWARE log that is checked below.
            File.WriteAllText(machine.PathOf("EnableLicenseLog"), "");
            machine.Run("CHECK_LICENSE", "SQLSOFTWARE", machine.Folder + "\\result.txt");
            Assert.Equal("SQL licence expired", File.ReadAllText(machine.PathOf("result.txt")));
            Assert.Contains("Component SQLSOFTWARE", File.ReadAllText(machine.PathOf("Lic_SQLSOFTWARE")));
        }

        [Fact]
        public void AgentLicenseWithoutItsFileIsMissing()
        {
            Machine machine = new Machine();
            machine.Run("CHECK_LICENSE", "SQLSOFTWARE", machine.Folder + "\\result.txt");
            Assert.StartsWith("License information missing.", File.ReadAllText(machine.PathOf("result.txt")));
            Assert.False(File.Exists(machine.PathOf("Lic_SQLSOFTWARE")));
        }

        [Fact]
        public void PlatformLicenseWritesTheRegistrysMessage()
        {
            Machine machine = new Machine();
            // An empty SysazoDataSecurityPlatform.exe in the folder is expected to make the check
            // read the registry values set below instead of a data file.
            File.WriteAllText(machine.PathOf("SysazoDataSecurityPlatform.exe"), "");
            // The variable is set on this test process, and Run copies it into the child's
            // environment. It also stays set for every later test in the same process.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", machine.PathOf("registry"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\SysazoAuditor Suite\SysazoAuditor Suite\LCILPEL"))
            {
                // Both values are stored encrypted. Their names are the component name plus _Stat
                // or _Err, and the _Err text is what should reach the result file.
                key.SetValue("SQL Server_Stat", SysazoEncryption.EncryptString("TRUE"));
                key.SetValue("SQL Server_Err", SysazoEncryption.EncryptString("SQL Server licence expired"));
            }
            machine.Run("CHECK_LICENSE", "SQLSOFTWARE", machine.Folder + "\\result.txt");
            Assert.Equal("SQL Server licence expired", File.ReadAllText(machine.PathOf("result.txt")));
        }
    }

    // The stand-in SharePoint Online and Exchange Online server, on a free port, with a tenant file of its own.
    public class OnlineServer : IDisposable
    {
        public readonly string Url;
        private readonly Process m_process;

        public OnlineServer()
        {
            // Binding to port 0 makes the OS choose a free port, which is read and then released
            // for the server to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int nPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string strTenant = Path.GetTempFileName();
            // The server returns two items per page, so the three sites arrive in two batches.
            // Only ann and cid have a personal-space path.
            File.WriteAllLines(strTenant, new[]
            {
                "account admin@t.test Adm1n",
                "account ann@t.test Ann1 /personal/ann_t_test/",
                "account ben@t.test Ben1",
                "account cid@t.test Cid1 /personal/cid_t_test/",
                "site https://t.test/sites/one",
                "site https://t.test/sites/two",
                "site https://t.test/sites/three",
            });
            m_process = Machine.Start("OnlineServer.exe", nPort + " \"" + strTenant + "\"");
            // Reading the server's "Listening on" line blocks until its listener has started, so
            // no test connects too early.
            m_process.StandardOutput.ReadLine();
            Url = "http://127.0.0.1:" + nPort;
        }

        public void Dispose()
        {
            m_process.Kill();
        }
    }

    public class OnlineJobTests : IClassFixture<OnlineServer>
    {
        private readonly OnlineServer m_server;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own Machine folder
        /// while all of them share the one server.
        /// </summary>
        private readonly Machine m_machine = new Machine();

        public OnlineJobTests(OnlineServer server)
        {
            m_server = server;
        }

        [Fact]
        public void SpoCredentialsAreCheckedWithTheServer()
        {
            // The server checks the Basic login on every request, so the wrong password gets a
            // 401, and its text is expected in bad.log.
            m_machine.Run("ENUM_SPO_CREDS", m_server.Url + "/admin", "admin@t.test", "Adm1n", m_machine.PathOf("good"));
            m_machine.Run("ENUM_SPO_CREDS", m_server.Url + "/admin", "admin@t.test", "wrong", m_machine.PathOf("bad"));
            Assert.Equal("Credentials success", File.ReadAllText(m_machine.PathOf("good")).Trim());
            Assert.Equal("Credentials failed", File.ReadAllText(m_machine.PathOf("bad")).Trim());
            Assert.Contains("401", File.ReadAllText(m_machine.PathOf("bad.log")));
        }

        [Fact]
        public void SiteCollectionsAreListedInEveryBatch()
        {
            // The run has to follow the next start index from the first batch (two sites) to the
            // second (one site) to list all three sites in order.
            m_machine.Run("ENUM_SP_SITE_COLL", m_server.Url + "/admin", "admin@t.test", "Adm1n", m_machine.PathOf("sites"), "1");
            Assert.Equal(new[] { "https://t.test/sites/one", "https://t.test/sites/two", "https://t.test/sites/three" }, File.ReadAllLines(m_machine.PathOf("sites")));
        }

        [Fact]
        public void OneDriveUrlsAreListedForAccountsWithOneOnEverySearchPage()
        {
            m_machine.Run("ENUM_OD_SITE_COLL", m_server.Url + "/admin", "admin@t.test", "Adm1n", m_machine.PathOf("od"), "1");
            Assert.Equal(new[] { m_server.Url + "/my/personal/ann_t_test/", m_server.Url + "/my/personal/cid_t_test/" }, File.ReadAllLines(m_machine.PathOf("od")));
            Assert.Equal("1", File.ReadAllText(m_machine.PathOf("od.val")));
        }

        [Fact]
        public void OneDriveRefusedOrValidateOnlyWritesOnlyTheVal()
        {
            m_machine.Run("ENUM_OD_SITE_COLL", m_server.Url + "/admin", "admin@t.test", "wrong", m_machine.PathOf("bad"), "1");
            // An output path ending in LPODValidate is expected to make the run only validate: it
            // writes LPODValidate.val but no URL list.
            m_machine.Run("ENUM_OD_SITE_COLL", m_server.Url + "/admin", "admin@t.test", "Adm1n", m_machine.Folder + "//LPODValidate", "1");
            Assert.Matches("^<ERR>Please validate the credentials.*401.*</ERR>$", File.ReadAllText(m_machine.PathOf("bad.val")));
            Assert.Equal("1", File.ReadAllText(m_machine.PathOf("LPODValidate.val")));
            Assert.False(File.Exists(m_machine.PathOf("bad")));
            Assert.False(File.Exists(m_machine.PathOf("LPODValidate")));
        }

        [Fact]
        public void ExchangeOnlineCredentialsAreCheckedWithTheServer()
        {
            string strConfig = m_machine.PathOf("CleanUp.exe.config");
            // Replacing the outlook.office365.com host in the copied config sends the Exchange
            // sign-in to the local server, which accepts any tenant account there.
            File.WriteAllText(strConfig, File.ReadAllText(strConfig).Replace("https://outlook.office365.com", m_server.Url));
            m_machine.Run("EXCH_ONL_VALIDATION", "ann@t.test", "Ann1", "t.test", m_machine.PathOf("good"), "1");
            m_machine.Run("EXCH_ONL_VALIDATION", "ann@t.test", "wrong", "t.test", m_machine.PathOf("bad"), "1");
            Assert.Equal("true", File.ReadAllText(m_machine.PathOf("good")).Trim());
            Assert.Equal("false", File.ReadAllText(m_machine.PathOf("bad")).Trim());
            Assert.Contains("401", File.ReadAllText(m_machine.PathOf("bad.log")));
        }
    }
}
