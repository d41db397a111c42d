using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Android.Content;
using JalleRex;
using Xunit;
using Activity = Android.App.Activity;
using Device = Android.App.Device;

// Starts stubs/WalletApi on a free loopback port and points the app at it.
public sealed class Backend : IDisposable
{
    readonly Process server;
    public Backend()
    {
        // Port 0 makes the OS pick a free loopback port, and stopping the listener frees that port
        // for the server started below.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Api.BaseUrl = "http://" + free.LocalEndpoint;
        free.Stop();
        server = Process.Start(new ProcessStartInfo("dotnet", $"run --project {AppContext.BaseDirectory}../../../../stubs/WalletApi --urls {Api.BaseUrl}") { RedirectStandardOutput = true });
        // Waits for the listening message so that no request arrives too early, then drains the
        // rest of the output so a full pipe cannot block the server.
        while (!server.StandardOutput.ReadLine().Contains("Now listening")) { }
        server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
    }
    public void Dispose() => server.Kill(true);
}

public class JobTests : IClassFixture<Backend>
{
    static ISharedPreferences Prefs => new Activity().GetSharedPreferences("jallerex", FileCreationMode.Private);

    public JobTests(Backend backend) => Prefs.Edit().Remove("token").Apply();

    static string Start(params string[] lines)
    {
        Device.Launch();
        foreach (var line in lines) Device.Input(line);
        return Device.Screen();
    }

    /// <summary>
    /// An empty password gives "input_password ", and Input sets that field to the text after the
    /// space, which is an empty string.
    /// </summary>
    static string SignIn(string login, string password) => Start("input_login " + login, "input_password " + password, "btn_login");

    [Fact]
    public void SignIn_ShowsDashboard()
    {
        Assert.Equal("txt_hello Hi, Asha Traders\ntxt_sub RT1001  ·  RETAILER  ·  ACTIVE\ntxt_main ₹12,345.50\ntxt_aeps ₹800.00\ntxt_reward ₹42.25\n" +
            " Mobile Recharge   ·   Recharge\n AEPS Withdrawal   ·   Banking\nbtn_logout Log out", SignIn("asha", "asha123"));
        Assert.NotNull(Prefs.GetString("token", null));
    }

    [Fact]
    public void RefusedSignIn_ShowsError()
    {
        Assert.Contains("txt_msg Wrong login or password.", SignIn("asha", "nope"));
        Assert.EndsWith("btn_login Sign In\ntxt_msg Login and password are both required.", SignIn("asha", ""));
        var url = Api.BaseUrl;
        Api.BaseUrl = "http://127.0.0.1:1";
        try { Assert.Contains("txt_msg Network error: ", SignIn("asha", "asha123")); }
        finally { Api.BaseUrl = url; }
    }

    [Fact]
    public void SavedToken_SkipsSignIn()
    {
        SignIn("ravi", "ravi456");
        Assert.Contains("txt_hello Hi, Ravi Stores\ntxt_sub DS2002  ·  DISTRIBUTOR  ·  PENDING\ntxt_main ₹150.00\ntxt_aeps ₹0.00", Start());
    }

    [Fact]
    public void ExpiredToken_SignsOut()
    {
        // An unknown token makes the server answer 401, and the app is expected to drop the token
        // and show sign-in.
        Prefs.Edit().PutString("token", "expired").Apply();
        Assert.Contains("btn_login Sign In", Start());
        Assert.Null(Prefs.GetString("token", null));
    }

    [Fact]
    public void LogOut_ShowsSignIn()
    {
        SignIn("asha", "asha123");
        Device.Input("btn_logout");
        Assert.Contains("btn_login Sign In", Device.Screen());
        Assert.Null(Prefs.GetString("token", null));
        Assert.Contains("btn_login Sign In", Start());
    }
}
