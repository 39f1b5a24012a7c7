/*
 * Base for the phone tests: each test gets its own MintApi server, started from a seed data file
 * on a port the OS picks, and its own temp data folder for the phone app. Console output from the
 * whole process is captured, so tests can read the verification codes that the mail step prints.
 * The helpers drive the app through its visible controls (pressing buttons and typing into fields
 * by label) and can also call the API directly with the signed-in user's token.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Mint.Phone;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mint.Tests
{
    /// <summary>
    /// Starts MintApi on 127.0.0.1 with a fresh state, and the real App on the phone stand-in.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// Shared by every test, because console output is redirected once for the whole process.
        /// </summary>
        static readonly StringBuilder printed = new StringBuilder();
        protected readonly WebApplication Server;
        /// <summary>
        /// Unique per test instance, so phones started again within one test find the same data
        /// while separate tests share none.
        /// </summary>
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "mint-test-" + Guid.NewGuid().ToString("N"));
        protected PhoneApp Phone;

        static PhoneTest()
        {
            // Wrapped in a synchronized writer because the app and the server can print from other
            // threads.
            Console.SetOut(TextWriter.Synchronized(new StringWriter(printed)));
        }

        protected PhoneTest(string dataFile = "data.json")
        {
            Server = StartApi(dataFile);
        }

        /// <summary>Starts MintApi on 127.0.0.1 with the seed data file, fresh.</summary>
        protected static WebApplication StartApi(string dataFile)
        {
            // Port 0 lets the OS choose, and the chosen address is read back through UrlOf.
            var api = MintApi.Program.Build(new[] { "--urls", "http://127.0.0.1:0" }, Path.Combine(AppContext.BaseDirectory, dataFile));
            api.StartAsync().Wait();
            return api;
        }

        protected static string UrlOf(WebApplication api) => api.Urls.First() + "/api/";

        protected string ApiUrl => UrlOf(Server);

        /// <summary>Starts the app as the phone does, a new process but for the data folder.</summary>
        protected void StartPhone(string apiUrl = null)
        {
            // Closes any phone that is already running and clears the static current user, so the
            // new app keeps nothing in memory and has only what is in DataFolder.
            Phone?.Dispose();
            App.CurrentUser = null;
            Phone = new PhoneApp(DataFolder, apiUrl ?? ApiUrl);
            Phone.Start();
        }

        protected string Screen => Phone.Show();

        protected T ViewModel<T>() => (T)Phone.CurrentPage.BindingContext;

        /// <summary>The last code mailed to the address.</summary>
        protected static string MailedCode(string email)
        {
            // Finds every mail line for this address and takes the six digits of the last one;
            // Last throws if no code was ever printed for it.
            lock (printed)
                return Regex.Matches(printed.ToString(), $@"\[mail\] to {Regex.Escape(email)}: .* code is (\d{{6}})").Last().Groups[1].Value;
        }

        protected static string Printed
        {
            get { lock (printed) return printed.ToString(); }
        }

        protected void SignUp(string email, string password = "secret1")
        {
            Phone.Press("Register");
            Phone.Type("First name", "Ann");
            Phone.Type("Last name", "Lee");
            Phone.Type("Email", email);
            Phone.Type("Password", password);
            Phone.Press("Register");
        }

        protected void Register(string email, string password = "secret1")
        {
            // After sign-up the app waits for the mailed code, so this completes verification with
            // the code just printed.
            SignUp(email, password);
            Phone.Type("Code", MailedCode(email));
            Phone.Press("Verify");
        }

        protected void LogIn(string email, string password = "secret1")
        {
            Phone.Type("Email", email);
            Phone.Type("Password", password);
            Phone.Press("Login");
        }

        /// <summary>Posts to MintApi with the signed-in user's token, as another of their phones would.</summary>
        protected JObject PostAsUser(string path, object request)
        {
            using var client = new HttpClient();
            // Needs a signed-in user; App.CurrentUser is null otherwise.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CurrentUser.Token);
            var response = client.PostAsync(ApiUrl + path, new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "text/json")).Result;
            // Any status outside 2xx fails the test before the body is parsed as a JSON object.
            Assert.True(response.IsSuccessStatusCode);
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        public void Dispose()
        {
            // The phone is closed before the server is stopped.
            Phone?.Dispose();
            Server.StopAsync().Wait();
        }
    }
}
