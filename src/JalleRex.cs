/*
 * Signs a retailer in against an HTTP backend, keeps the returned bearer token both in the static
 * Api class and in private shared preferences, then shows wallet balances and allowed services.
 * MainActivity first looks for a saved token and jumps straight to DashboardActivity when one
 * exists; otherwise DoLogin posts the credentials and stores the token on success.
 * DashboardActivity calls Me and then Services, both of which read Api.Token, so the token must be
 * set before either runs. A Me response without ok true, or the logout button, clears the token
 * from both places and returns to the sign-in screen.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Nodes;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

// JalleRex — native Android retailer wallet app (C#, .NET for Android).
// Two screens: Sign In, and a Dashboard that shows wallet balances +
// the retailer's allowed services (all live from the backend).

namespace JalleRex
{
    // One shared HTTP client + session token for the whole app.
    public static class Api
    {
        /// <summary>
        /// Read once when the class is first used; every endpoint is appended as "/api/...", so the
        /// value should have no trailing slash.
        /// </summary>
        public static string BaseUrl = System.Environment.GetEnvironmentVariable("JALLEREX_API_URL") ?? "https://wallet-api.example";
        public static string Token;
        /// <summary>
        /// Reused by all three calls; a request that exceeds the 30-second timeout throws, and the
        /// callers' catch blocks turn that into a message.
        /// </summary>
        static readonly HttpClient Http = new HttpClient { Timeout = System.TimeSpan.FromSeconds(30) };

        /// <summary>
        /// The body is parsed whatever the HTTP status, so the caller decides success from the "ok"
        /// field alone; a body that is not JSON makes Parse throw.
        /// </summary>
        public static async System.Threading.Tasks.Task<JsonNode> Login(string login, string password)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { {"login", login}, {"password", password} });
            var resp = await Http.PostAsync(BaseUrl + "/api/login.ashx", form);
            return JsonNode.Parse(await resp.Content.ReadAsStringAsync());
        }

        public static async System.Threading.Tasks.Task<JsonNode> Me()
        {
            // A fresh request message is built on each call because the Authorization header
            // belongs to the message, not the shared client.
            var req = new HttpRequestMessage(HttpMethod.Get, BaseUrl + "/api/me.ashx");
            req.Headers.Add("Authorization", "Bearer " + Token);
            var resp = await Http.SendAsync(req);
            return JsonNode.Parse(await resp.Content.ReadAsStringAsync());
        }

        public static async System.Threading.Tasks.Task<JsonNode> Services()
        {
            // Same pattern as Me, sending the current token as a Bearer header.
            var req = new HttpRequestMessage(HttpMethod.Get, BaseUrl + "/api/services.ashx");
            req.Headers.Add("Authorization", "Bearer " + Token);
            var resp = await Http.SendAsync(req);
            return JsonNode.Parse(await resp.Content.ReadAsStringAsync());
        }
    }

    [Activity(Label = "@string/app_name", Theme = "@android:style/Theme.Material.Light.NoActionBar", MainLauncher = true)]
    public class MainActivity : Activity
    {
        EditText _login, _pass;
        Button _btn;
        TextView _msg;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // already signed in → go straight to dashboard
            var saved = GetSharedPreferences("jallerex", FileCreationMode.Private).GetString("token", null);
            // Calling Finish after StartActivity removes sign-in from the back stack, so Back from
            // the dashboard leaves the app; return skips inflating the form.
            if (!string.IsNullOrEmpty(saved)) { Api.Token = saved; StartActivity(new Intent(this, typeof(DashboardActivity))); Finish(); return; }

            SetContentView(Resource.Layout.activity_main);
            _login = FindViewById<EditText>(Resource.Id.input_login);
            _pass  = FindViewById<EditText>(Resource.Id.input_password);
            _btn   = FindViewById<Button>(Resource.Id.btn_login);
            _msg   = FindViewById<TextView>(Resource.Id.txt_msg);
            _btn.Click += async (s, e) => await DoLogin();
        }

        async System.Threading.Tasks.Task DoLogin()
        {
            // The button stays disabled until the finally block, so a second tap cannot start
            // another request while one is pending.
            _msg.Text = ""; _btn.Enabled = false; _btn.Text = "Signing in…";
            try
            {
                // Only the login is trimmed; the password is sent exactly as typed, and a null
                // field becomes an empty string.
                var j = await Api.Login((_login.Text ?? "").Trim(), _pass.Text ?? "");
                // Only an explicit true counts as success; a missing field or null body falls
                // through to the error text.
                if (j?["ok"]?.GetValue<bool>() == true)
                {
                    Api.Token = j["token"]?.GetValue<string>();
                    // Persisting the token lets the next launch of MainActivity skip the form.
                    GetSharedPreferences("jallerex", FileCreationMode.Private).Edit().PutString("token", Api.Token).Apply();
                    StartActivity(new Intent(this, typeof(DashboardActivity)));
                    Finish();
                }
                else _msg.Text = j?["error"]?.GetValue<string>() ?? "Login failed. Please try again.";
            }
            catch (System.Exception ex) { _msg.Text = "Network error: " + ex.Message; }
            finally { _btn.Enabled = true; _btn.Text = "Sign In"; }
        }
    }

    [Activity(Label = "JalleRex", Theme = "@android:style/Theme.Material.Light.NoActionBar")]
    public class DashboardActivity : Activity
    {
        TextView _hi, _sub, _main, _aeps, _reward;
        LinearLayout _svc;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_dashboard);
            _hi = FindViewById<TextView>(Resource.Id.txt_hello);
            _sub = FindViewById<TextView>(Resource.Id.txt_sub);
            _main = FindViewById<TextView>(Resource.Id.txt_main);
            _aeps = FindViewById<TextView>(Resource.Id.txt_aeps);
            _reward = FindViewById<TextView>(Resource.Id.txt_reward);
            _svc = FindViewById<LinearLayout>(Resource.Id.list_services);
            FindViewById<Button>(Resource.Id.btn_logout).Click += (s, e) => Logout();
            // Load is not awaited, so OnCreate returns and the screen shows before any data
            // arrives.
            Load();
        }

        async void Load()
        {
            try
            {
                var me = await Api.Me();
                // Any reply without ok true, such as a rejected token, signs the user out instead
                // of showing partial data.
                if (me?["ok"]?.GetValue<bool>() != true) { Logout(); return; }
                var u = me["user"];
                _hi.Text = "Hi, " + (u["name"]?.GetValue<string>() ?? "Retailer");
                // A missing field contributes an empty string, leaving just the separators.
                _sub.Text = u["code"]?.GetValue<string>() + "  ·  " + u["role"]?.GetValue<string>() + "  ·  " + u["status"]?.GetValue<string>();
                _main.Text = Money(u, "mainWallet");
                _aeps.Text = Money(u, "aepsWallet");
                _reward.Text = Money(u, "reward");

                var svc = await Api.Services();
                var list = svc?["services"]?.AsArray();
                // Existing rows are cleared first so a repeated Load does not duplicate the list.
                _svc.RemoveAllViews();
                if (list != null)
                    foreach (var sItem in list)
                    {
                        var tv = new TextView(this);
                        tv.Text = (sItem?["name"]?.GetValue<string>() ?? "") + "   ·   " + (sItem?["category"]?.GetValue<string>() ?? "");
                        // SetPadding takes pixels, while TextSize is in scaled pixels.
                        tv.SetPadding(14, 18, 14, 18);
                        tv.SetTextColor(Android.Graphics.Color.ParseColor("#3a3550"));
                        tv.TextSize = 14;
                        _svc.AddView(tv);
                    }
            }
            catch (System.Exception ex) { _hi.Text = "Couldn't load: " + ex.Message; }
        }

        static string Money(JsonNode u, string key)
        {
            // A missing key shows as zero; for example 1234.5 formats as "₹1,234.50" under a
            // culture with comma grouping, since N2 follows the current culture.
            var v = u[key]?.GetValue<decimal>() ?? 0m;
            return "₹" + v.ToString("N2");
        }

        void Logout()
        {
            // Removing the saved token makes the next MainActivity show the sign-in form instead
            // of redirecting back here.
            GetSharedPreferences("jallerex", FileCreationMode.Private).Edit().Remove("token").Apply();
            Api.Token = null;
            StartActivity(new Intent(this, typeof(MainActivity)));
            Finish();
        }
    }
}
