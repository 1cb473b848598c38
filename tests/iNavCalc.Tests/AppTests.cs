/*
 * Drives the whole app end to end: each Launch builds a new Device over the test's data folder,
 * feeds the given lines as input and keeps only the last printed screen, with any pages or shares
 * the final command opened. Shared preferences stay in that folder between Launch calls of one
 * test, so a later Launch checks what an earlier one stored. Accepted adds the tap that accepts
 * the disclaimer, and later launches in the same test rely on that acceptance being remembered.
 */
using Xunit;

namespace iNavCalc.Tests;

/// <summary>
/// The app started on the Android stand-in's device as the launcher starts it, against the nav
/// service stand-in; each test has a new device data folder unless it launches again.
/// </summary>
public class AppTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own empty folder and starts
    /// as a first launch.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), "inavcalc-" + Guid.NewGuid());

    /// <summary>
    /// Reading Stand.Port and dropping the value runs that type's static setup before the first
    /// launch.
    /// </summary>
    public AppTests() { _ = Stand.Port; }

    /// <summary>
    /// Launches the app, types the lines and answers the last screen, with the pages and shares it opened.
    /// </summary>
    string Launch(params string[] lines)
    {
        var output = new StringWriter();
        new Android.Device(typeof(iNavCalc.Droid.MainActivity).Assembly, data).Run(new StringReader(string.Join("\n", lines)), output);
        string screens = output.ToString();
        // Every screen starts with "title: ", so the text from its last occurrence is the screen
        // printed after the final line; the end of the input stops Run without a "quit".
        return screens.Substring(screens.LastIndexOf("title: "));
    }

    string Accepted(params string[] lines) => Launch(new[] { "tap plogBtn" }.Concat(lines).ToArray());

    [Fact]
    public void FirstLaunch_ShowsTheDisclaimerAndHidesTheControls()
    {
        string screen = Launch();
        Assert.StartsWith("title: iNavCalc" + Environment.NewLine, screen);
        Assert.Contains("plogBtn: ACCEPT", screen);
        Assert.Contains("results [DarkOrange]: DISCLAIMER:", screen);
        Assert.DoesNotContain("RouteCMD", screen);
        Assert.DoesNotContain("ParsCMD", screen);
        Assert.DoesNotContain("prevParsBtn", screen);
        Assert.DoesNotContain("spinner", screen);
    }

    [Fact]
    public void Accept_ShowsTheControlsAndInstructions_AndIsRemembered()
    {
        string screen = Launch("tap plogBtn");
        Assert.Contains("plogBtn: GET PLOG", screen);
        Assert.Contains("RouteCMD", screen);
        Assert.Contains("prevParsBtn: PREVIOUS...", screen);
        Assert.Contains("spinner: RESET...", screen);
        Assert.Contains("results [White]: Enter Route", screen);
        // A second device on the same folder shows that the acceptance was saved.
        screen = Launch();
        Assert.Contains("plogBtn: GET PLOG", screen);
        Assert.Contains("spinner: RESET...", screen);
    }

    [Fact]
    public void GetPlog_SharesAndShowsTheLinkInGreen_AndSavesRouteAndParameters()
    {
        string screen = Accepted("type RouteCMD EGLL LAM BIG", "type ParsCMD TAS=90 BURN=25", "tap plogBtn");
        // Screens are joined with Environment.NewLine, so splitting on a line feed can leave a
        // carriage return, which Trim removes.
        string link = screen.Split("\n").Single(l => l.StartsWith("https://portal.example/WebApps/VIEW/PlogWebView.aspx?ID=")).Trim();
        Assert.Equal(36, link.Length - link.IndexOf('=') - 1);
        Assert.Contains("results [Green]: Click link below for results:", screen);
        Assert.Contains("share sheet \"Share via\": iNavCalc | PLOG results " + link, screen);
        screen = Launch();
        Assert.Contains("RouteCMD: EGLL LAM BIG", screen);
        Assert.Contains("ParsCMD: TAS=90 BURN=25", screen);
    }

    [Fact]
    public void GetPlog_ParametersTheServiceRefuses_ShowTheProblemAndNoLink()
    {
        // "BURN" has no '=', so the service refuses the PLOG request with an "_error_ " reply, and
        // no link may appear.
        string screen = Accepted("type RouteCMD EGLL LAM", "type ParsCMD TAS=90 BURN", "tap plogBtn");
        Assert.Contains("results [Orange]: Problem when preparing PLOG for sharing", screen);
        Assert.DoesNotContain("Green", screen);
    }

    [Fact]
    public void GetPlog_ErrorPaths()
    {
        // The first tap accepts the disclaimer; the second asks for a PLOG with an empty route.
        Assert.Contains("results [White]: Route is blank.", Accepted("tap plogBtn"));
        Assert.Contains("results [White]: Route cannot be parsed.", Launch("type RouteCMD EGLL NOSUCH", "tap plogBtn"));
        Assert.Contains("results [White]: Route contains only one waypoint.", Launch("type RouteCMD EGLL", "tap plogBtn"));
        // "network off" lasts only for this device; the next Launch makes a new one with the
        // network on.
        Assert.Contains("results [Red]: No internet access.", Launch("type RouteCMD EGLL LAM", "network off", "tap plogBtn"));
    }

    [Fact]
    public void Previous_PutsTheSavedParametersBack()
    {
        Accepted("type RouteCMD EGLL LAM", "type ParsCMD TAS=90 BURN=25", "tap plogBtn");
        string screen = Launch("type RouteCMD EGKK DVR", "type ParsCMD TAS=120", "tap prevParsBtn");
        Assert.Contains("ParsCMD: TAS=90 BURN=25", screen);
        Assert.Contains("RouteCMD: EGKK DVR", screen);
    }

    [Fact]
    public void Reset_FillsTheFactoryDefaultsOfEachUnit()
    {
        Assert.Contains("ParsCMD: TAS=100 FUELUNIT=UKGAL BURN=6.6", Accepted("pick spinner 1"));
        Assert.Contains("ParsCMD: TAS=100 FUELUNIT=USGAL BURN=7.9", Launch("pick spinner 2"));
        Assert.Contains("ParsCMD: TAS=100 FUELUNIT=L BURN=30", Launch("pick spinner 3"));
    }

    /// <summary>
    /// The service matches the user by name or e-mail, ignoring case, and the password exactly.
    /// </summary>
    static readonly string[] SignIn = { "tap menu_my_account", "type login_fragment_edtUser jsmith", "type login_fragment_edtPass Cessna172", "tap login_fragment_loginBtn" };

    [Fact]
    public void SignIn_ShowsTheName_IsRemembered_AndGivesTheUsersOwnWaypoints()
    {
        string screen = Accepted(SignIn);
        Assert.StartsWith("title: iNavCalc  [jsmith]" + Environment.NewLine, screen);
        Assert.DoesNotContain("dialog:", screen);
        // Relies on SMFARM being a user-owned waypoint: the service keeps such rows only when
        // their owner field matches the first argument.
        screen = Launch("type RouteCMD EGLL SMFARM", "tap plogBtn");
        Assert.StartsWith("title: iNavCalc  [jsmith]", screen);
        Assert.Contains("results [Green]: Click link below", screen);
    }

    [Fact]
    public void SignIn_WrongBlankOrOffline_GivesItsMessage()
    {
        // The password differs from the stored one, and passwords are compared exactly, case
        // included.
        Assert.Contains("login_fragment_txtMsg: Invalid credentials. Click SIGN UP if forgotten.", Launch(SignIn.Take(2).Append("type login_fragment_edtPass cessna").Append(SignIn[3]).ToArray()));
        Assert.Contains("login_fragment_txtMsg: Invalid credentials (cannot be blank).", Launch(SignIn.Take(2).Append(SignIn[3]).ToArray()));
        string screen = Launch(SignIn.Prepend("network off").ToArray());
        Assert.Contains("login_fragment_txtMsg [Red]: No internet access.", screen);
        Assert.StartsWith("title: iNavCalc" + Environment.NewLine, screen);
    }

    [Fact]
    public void SignOut_ForgetsTheUser()
    {
        Launch(SignIn);
        string screen = Launch("tap menu_my_account");
        Assert.Contains("login_fragment_txtMsg: jsmith: SIGN OUT or MANAGE", screen);
        // With a user signed in, the login button of the reopened dialog signs out.
        screen = Launch("tap menu_my_account", "tap login_fragment_loginBtn");
        Assert.StartsWith("title: iNavCalc" + Environment.NewLine, screen);
        Assert.StartsWith("title: iNavCalc" + Environment.NewLine, Launch());
    }

    [Fact]
    public void Dialog_SignUpOpensThePortal_CancelCloses()
    {
        Assert.Contains("page opened: https://portal.example/Account/Login.aspx", Launch("tap menu_my_account", "tap login_fragment_signupBtn"));
        // A dismissed dialog leaves the device's dialog list, so no "dialog:" section is printed.
        Assert.DoesNotContain("dialog:", Launch("tap menu_my_account", "tap login_fragment_cancelBtn"));
    }

    [Fact]
    public void Help_OpensTheUserGuide()
    {
        Assert.Contains("page opened: https://site.example/docs/fly/iNavCalcUsersGuide.html", Launch("tap menu_help"));
    }
}
