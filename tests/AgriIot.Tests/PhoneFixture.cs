using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using AgriIot.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AgriIot.Tests
{
    /// <summary>The cloud stand-in, in process on a free loopback port, shared by every test; the app is pointed at it.</summary>
    public static class Cloud
    {
        static readonly WebApplication s_app;
        public static readonly string Url;
        public static readonly HttpClient Http;

        static Cloud()
        {
            // Port 0 lets the system pick a free loopback port, and the real address is read back
            // from Urls.
            s_app = AgriIot.Server.Program.Build(new string[0], "http://127.0.0.1:0");
            s_app.StartAsync().GetAwaiter().GetResult();
            Url = s_app.Urls.First().TrimEnd('/') + "/";
            // This is set before any phone starts, so every app started later talks to this
            // server.
            Environment.SetEnvironmentVariable("AGRIIOT_SERVER", Url);
            Http = new HttpClient { BaseAddress = new Uri(Url) };
        }

        public static FarmState State => s_app.Services.GetRequiredService<FarmState>();

        /// <summary>
        /// It is empty on purpose. Calling it runs the static constructor, so the server is up
        /// before a test sets its data folder.
        /// </summary>
        public static void Ensure() { }
    }

    /// <summary>A fresh phone for each test: its own data folder, the app started from MainActivity.</summary>
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// A fresh folder per test keeps one test's remembered login out of the next. Phones
        /// started within one test share it.
        /// </summary>
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "agriiot-test-" + Guid.NewGuid().ToString("N"));

        protected PhoneTest()
        {
            Cloud.Ensure();
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("AGRIIOT_DATA", DataDir);
        }

        protected static Phone.Phone StartPhone()
        {
            // The previous phone's hub is stopped first, so two apps never keep live connections
            // to the one cloud.
            SwitchOff();
            return AgriIot.Phone.Phone.Start();
        }

        /// <summary>The number of the row of list that shows text.</summary>
        protected static string Row(string screen, string list, string text) =>
            Regex.Match(screen.Substring(screen.IndexOf(list)), @"\[(\d+)\] " + Regex.Escape(text) + " ").Groups[1].Value;

        /// <summary>Opens the device tab's type row of list that shows name.</summary>
        protected static string OpenTypeRow(Phone.Phone phone, string list, string name) =>
            phone.Run($"pick {list} {Row(phone.Run("tab 1"), list, name)}");

        /// <summary>The screen (after the one given) once it shows text, or after 3 s.</summary>
        protected static string WaitFor(Phone.Phone phone, string text, string screen = null)
        {
            screen = screen ?? phone.Run("show");
            // 30 waits of 100 ms make the 3 s limit. Carriage returns are dropped so text spanning
            // lines still matches.
            for (int i = 0; i < 30 && !screen.Replace("\r", "").Contains(text); i++)
                screen = phone.Run("wait 100");
            return screen;
        }

        // the phone is switched off: its app's live connection to the cloud ends with it
        static void SwitchOff()
        {
            if (Xamarin.Forms.Application.Current?.MainPage?.Navigation.NavigationStack.FirstOrDefault() is AgriIot.Pages.LoginPage login)
                login.StopHubAsync().GetAwaiter().GetResult();
        }

        public virtual void Dispose()
        {
            SwitchOff();
            // A folder still held open is left behind rather than failing the test.
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
