/*
 * Runs the library's Core and DataService calls against an in-process HTTP service on a loopback
 * port and checks their answers. Stand starts that service once and sets the two URL environment
 * variables. Every CoreTests instance touches Stand.Port so the service is running before any test
 * starts. Some tests swap the service URL for a dead port or a local listener and restore it
 * afterwards. Parallel runs are switched off at assembly level because these environment variables
 * are shared by the whole process.
 */
using System.Net;
using System.Net.Sockets;
using iNavCalc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iNavCalc.Tests;

/// <summary>
/// Starts the nav service stand-in once, on a free port, and points the library at it.
/// </summary>
public static class Stand
{
    /// <summary>
    /// The static initializer runs on first access to Stand, so the service starts once per
    /// process.
    /// </summary>
    public static readonly int Port = Start();

    /// <summary>
    /// Binding to port 0 lets the operating system pick an unused port, which is read and then
    /// released for the caller.
    /// </summary>
    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// The service is started before the URLs are published; the service URL ends in /Prod while
    /// the Azure URL is the root.
    /// </summary>
    static int Start()
    {
        int port = FreePort();
        NavService.Service.Start(port);
        Environment.SetEnvironmentVariable("INAVCALC_SERVICE_URL", $"http://127.0.0.1:{port}/Prod");
        Environment.SetEnvironmentVariable("INAVCALC_AZURE_URL", $"http://127.0.0.1:{port}/");
        return port;
    }
}

public class CoreTests
{
    /// <summary>
    /// Reading Port forces the static initializer to run, so the service is up before each test.
    /// </summary>
    public CoreTests() { _ = Stand.Port; }

    [Fact]
    public async Task ValidateFlyUser_GoodCredentials_SignsIn()
    {
        user user = await Core.validateFlyUser("jsmith", "Cessna172");
        Assert.True(user.isLoggedIn);
        Assert.Equal("jsmith", user.userName);
        Assert.Equal("j.smith@mail.example", user.userEmail);
    }

    [Fact]
    public async Task ValidateFlyUser_WrongPassword_IsNotLoggedIn()
    {
        // The password differs only in letter case, so the test expects a case-sensitive match.
        Assert.False((await Core.validateFlyUser("jsmith", "cessna172")).isLoggedIn);
    }

    [Fact]
    public async Task RequestRouteCmdTriplets_GivesTripletsInRouteOrder_WithTheUsersOwnWaypoints()
    {
        // Names are matched regardless of case and extra spaces, so "lam  egll" yields LAM then
        // EGLL, in input order, with four-decimal coordinates. SMFARM resolves only for jsmith.
        Assert.Equal("{LAM,51.6460,0.1517},{EGLL,51.4706,-0.4619}", await Core.RequestRouteCmdTriplets("GENERIC_USER", "lam  egll"));
        Assert.Equal("{EGLL,51.4706,-0.4619},{SMFARM,51.7000,-1.0500}", await Core.RequestRouteCmdTriplets("jsmith", "EGLL SMFARM"));
    }

    [Fact]
    public async Task RequestRouteCmdTriplets_UnknownWaypoint_IsSystemError()
    {
        Assert.Contains("System_Error", await Core.RequestRouteCmdTriplets("jsmith", "EGLL NOSUCH"));
    }

    [Fact]
    public async Task CreateNewWebViewEntry_ThenRequestPlogForWebView_AnswersTheEntryId()
    {
        string id = await Core.CreateNewWebViewEntry("a.khan@mail.example");
        // 36 is the length of a hyphenated GUID string.
        Assert.Equal(36, id.Length);
        // A successful plog request answers with the entry id itself.
        Assert.Equal(id, await Core.RequestPlogForWebView(id, "a.khan@mail.example", Uri.EscapeDataString("{EGLL,51.4706,-0.4619},{LAM,51.6460,0.1517}; TAS=100 BURN=30")));
    }

    [Fact]
    public async Task RequestPlogForWebView_UnknownEntry_IsSystemError()
    {
        Assert.Contains("System_Error", await Core.RequestPlogForWebView(Guid.NewGuid().ToString(), "a.khan@mail.example", "R"));
    }

    [Fact]
    public async Task ServiceThatDoesNotAnswer_IsSystemError()
    {
        string url = Environment.GetEnvironmentVariable("INAVCALC_SERVICE_URL");
        // Nothing is expected to listen on loopback port 9, so the call fails to connect; the
        // finally block restores the URL for later tests.
        Environment.SetEnvironmentVariable("INAVCALC_SERVICE_URL", "http://127.0.0.1:9/Prod");
        try
        {
            Assert.Contains("System_Error", await Core.RequestRouteCmdTriplets("jsmith", "EGLL LAM"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("INAVCALC_SERVICE_URL", url);
        }
    }

    [Fact]
    public async Task ReplyTooShortOrWithoutSuccess_IsSystemError()
    {
        // The lambda reads body on each request, so reassigning it further down changes every
        // later reply.
        string body = "\"";
        int port = Stand.FreePort();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The loop ends when listener.Stop makes GetContextAsync throw.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                context.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        });
        string url = Environment.GetEnvironmentVariable("INAVCALC_SERVICE_URL");
        Environment.SetEnvironmentVariable("INAVCALC_SERVICE_URL", $"http://127.0.0.1:{port}/");
        try
        {
            Assert.Contains("System_Error", await Core.CreateNewWebViewEntry("a.khan@mail.example"));
            Assert.Contains("System_Error", await Core.RequestPlogForWebView(Guid.NewGuid().ToString(), "a.khan@mail.example", "R"));
            Assert.Contains("System_Error", await Core.RequestRouteCmdTriplets("jsmith", "EGLL LAM"));
            Assert.Contains("System_Error", (await Core.validateFlyUser("jsmith", "Cessna172")).errMsg);
            // This reply is a quoted element, but it is not Success, so sign-in must still fail
            // with System_Error.
            body = "\"<Fail/>\"";
            user user = await Core.validateFlyUser("jsmith", "Cessna172");
            Assert.False(user.isLoggedIn);
            Assert.Contains("System_Error", user.errMsg);
        }
        finally
        {
            listener.Stop();
            Environment.SetEnvironmentVariable("INAVCALC_SERVICE_URL", url);
        }
    }

    [Fact]
    public async Task GetDataFromServiceAzure_PostsTheFormFields()
    {
        // The expected value is the raw reply, with its surrounding quotes and escaped inner
        // quotes.
        Assert.Equal("\"<Success IsUser=\\\"1\\\" UserName=\\\"akhan\\\" UserEmail=\\\"a.khan@mail.example\\\"/>\"",
            await DataService.getDataFromService_AZURE("VALIDATEFLYUSER", "akhan", "Piper28", "_", "_"));
    }
}
