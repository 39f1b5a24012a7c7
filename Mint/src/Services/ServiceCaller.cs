/*
 * Sends JSON requests to the web API at BaseAddress plus a method name, using POST, GET or PUT,
 * and hands the parsed reply to a caller-supplied callback instead of returning it. Each call
 * builds its own HttpClient with an Accept header, a 180-second timeout and, when App.CurrentUser
 * is set, a bearer token taken from it. Which status codes reach the callback differs by method,
 * so a caller that waits on the callback must check which codes invoke it. Request failures and
 * unparseable bodies are reported as an alert on App.Current.MainPage through ShowFailure, which
 * then calls back with the default value.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Newtonsoft.Json.Serialization;

namespace Mint.Services
{
    public class ServiceCaller : IServiceCaller
    {
        private readonly HttpClient client;
        /// <summary>
        /// Seconds; new TimeSpan(0, 0, 180) gives a three-minute limit per request.
        /// </summary>
        private const int SERVICE_TIME_OUT = 180;
        /// <summary>
        /// The web API's base address; the platform head may point it elsewhere.
        /// </summary>
        public static string BaseAddress { get; set; } = "https://mint-mobile-api-live.example/api/";

        /// <summary>
        /// Plain backing field with no change notification.
        /// </summary>
        private bool _isNotConnected = false;
        public bool IsNotConnected
        {

            get
            {
                return _isNotConnected;
            }
            set
            {
                _isNotConnected = value;

            }
        }
        /// <summary>
        /// Taken once, from the local zone at the moment the instance is built.
        /// </summary>
        TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
        JsonSerializer _serializer = new JsonSerializer();

        public ServiceCaller()
        {

        }

        /// <summary>
        /// Posts the request as JSON, leaving out null properties, and invokes the callback only
        /// for 200, 201, 400 and 500, or with nothing after a failed request or a body that does
        /// not parse; for any other status the callback never runs.
        /// </summary>
        public async Task CallHostService<TRequest, TResponse>(TRequest request, string methodName, Action<TResponse> callback)
        {
            // Stays default until a body parses, and the catch below reads it to decide whether to
            // report the failure.
            TResponse jsonResponse = default(TResponse);
            // Null properties are left out of the body, unlike the PUT call, which sends them as
            // JSON null.
            var httpContent = new StringContent(JsonConvert.SerializeObject(request, Formatting.Indented,
                        new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                        }), Encoding.UTF8, "text/json");

            // GZip replies are decompressed here, as in PUT but not in GET.
            HttpClientHandler handler = new HttpClientHandler() { AutomaticDecompression = System.Net.DecompressionMethods.GZip };
            HttpClient client = new HttpClient(handler);
            // An exception while setting headers is swallowed and the request still goes out.
            try
            {
                client.DefaultRequestHeaders.Add("Accept", "application/json");
                // Without a current user the request goes out with no Authorization header.
                if (App.CurrentUser != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CurrentUser.Token);
                }
               
            }
            catch (Exception ex)
            {
            }

            client.Timeout = new TimeSpan(0, 0, SERVICE_TIME_OUT);
            try
            {
                // A network failure or timeout ends in the catch below.
                var resultResource = await client.PostAsync(BaseAddress + methodName, httpContent);

                var resultcode = resultResource.StatusCode;
                switch (resultcode)
                {
                    case System.Net.HttpStatusCode.OK:
                        {
                            // PostAsync buffers the whole body by default, so .Result here does
                            // not wait on the network.
                            var responseResult = resultResource.Content.ReadAsStringAsync();
                            // A parse error leaves jsonResponse at its default, which sends the
                            // catch into ShowFailure.
                            jsonResponse = JsonConvert.DeserializeObject<TResponse>(responseResult.Result);
                            callback.Invoke(jsonResponse);
                            break;
                        }

                    case System.Net.HttpStatusCode.Created:
                        {
                            var responseResult = resultResource.Content.ReadAsStringAsync();
                            jsonResponse = JsonConvert.DeserializeObject<TResponse>(responseResult.Result);
                            callback.Invoke(jsonResponse);
                        }
                        break;

                    case System.Net.HttpStatusCode.BadRequest:
                        {
                            var responseResult = resultResource.Content.ReadAsStringAsync();
                            // The body is parsed only when there is one and the method name has
                            // neither "invitation" nor "token"; otherwise the callback receives
                            // the default value.
                            if (!string.IsNullOrEmpty(responseResult.Result) && !methodName.Contains("invitation") && !methodName.Contains("token")) { jsonResponse = JsonConvert.DeserializeObject<TResponse>(responseResult.Result); }


                            callback.Invoke(jsonResponse);
                        }
                        break;

                    case System.Net.HttpStatusCode.InternalServerError:
                        {
                            var responseResult = resultResource.Content.ReadAsStringAsync();
                            jsonResponse = JsonConvert.DeserializeObject<TResponse>(responseResult.Result);
                            // The alert is not awaited, so the callback runs at once, with the
                            // server's reason phrase shown over the page.
                            App.Current.MainPage.DisplayAlert("Alert", resultResource.ReasonPhrase, "Ok");

                            callback.Invoke(jsonResponse);
                        }
                        break;



                    // 401 and 408 end without any alert or callback.
                    case System.Net.HttpStatusCode.Unauthorized:

                        break;

                    case System.Net.HttpStatusCode.RequestTimeout:

                        break;
                }

            }
            catch (Exception ex)
            {
                // The caller still gets its callback, unless it had the body already.
                if (jsonResponse == null)
                    ShowFailure(ex, callback);
            }
        }
        /// <summary>
        /// Shows a failed request or a body that does not parse like a server error, then calls
        /// back with nothing, so the caller still ends its call.
        /// </summary>
        private static void ShowFailure<TResponse>(Exception ex, Action<TResponse> callback)
        {
            // DisplayAlert is not awaited, so the callback runs before the user dismisses the
            // alert.
            App.Current.MainPage.DisplayAlert("Alert", ex.Message, "Ok");
            callback.Invoke(default(TResponse));
        }
        /// <summary>
        /// Throws as soon as it is called, before any Task is returned.
        /// </summary>
        public Task CallUploadHostService<TRequest, TResponse>(TRequest request, string methodName, byte[] paramFileBytes, string filePath, string imageUploadingURL, Action<TResponse> callback)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Adds headers to the `client` field, not to the per-call clients the request methods
        /// create.
        /// </summary>
        private void SetHeadersValue()
        {
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.Add("Accept-Language", "en-US, en; q=0.5");
        }

        /// <summary>
        /// Sends a GET and calls back on 200, or with nothing, after showing the error, when the
        /// request fails or the body does not parse.
        /// </summary>
        public async Task CallHostGetService<TResponse>(string methodName, Action<TResponse> callback)
        {
            try
            {
                TResponse jsonResponse = default(TResponse);

                // Built without a handler, so this GET does not ask for GZip decompression.
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Add("Accept", "application/json");
                client.Timeout = new TimeSpan(0, 0, SERVICE_TIME_OUT);
                if (App.CurrentUser != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CurrentUser.Token);
                }

                var resultResource = await client.GetAsync(BaseAddress + methodName);
                var resultcode = resultResource.StatusCode;
                switch (resultcode)
                {
                    case System.Net.HttpStatusCode.OK:
                        {
                            var responseResult = resultResource.Content.ReadAsStringAsync();
                            // The inner try catches parse errors and exceptions thrown by the
                            // callback itself.
                            try
                            {
                                jsonResponse = JsonConvert.DeserializeObject<TResponse>(responseResult.Result);

                                callback.Invoke(jsonResponse);


                            }
                            catch (Exception ex)
                            {
                                // For a reference TResponse, an exception thrown by the callback
                                // after a non-null parse is swallowed without an alert or a second
                                // callback.
                                if (jsonResponse == null)
                                    ShowFailure(ex, callback);
                            }
                        }
                        break;

                    // 400, 401, 408 and any status without a case end without a callback.
                    case System.Net.HttpStatusCode.BadRequest:

                        break;

                    case System.Net.HttpStatusCode.Unauthorized:

                        break;

                    case System.Net.HttpStatusCode.RequestTimeout:

                        break;

                }

            }
            catch (Exception ex)
            {
                // Network failures and timeouts land here and always trigger the alert and a
                // default callback.
                ShowFailure(ex, callback);
            }
        }

        /// <summary>
        /// Sends a PUT with no try/catch, so network errors, timeouts and parse errors surface as a
        /// faulted Task and the callback does not run. Unlike POST, 400 bodies are always parsed,
        /// and any status without its own case calls back with the default value.
        /// </summary>
        public async Task CallHostPutService<TRequest, TResponse>(TRequest request, string methodName, bool isputMethod, Action<TResponse> callback)
        {

            TResponse jsonResponse = default(TResponse);
            var httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "text/json");

            HttpClientHandler handler = new HttpClientHandler() { AutomaticDecompression = System.Net.DecompressionMethods.GZip };
            HttpClient client = new HttpClient(handler);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            if (App.CurrentUser != null)
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.CurrentUser.Token);

            }
            client.Timeout = new TimeSpan(0, 0, SERVICE_TIME_OUT);
            var resultResource = await client.PutAsync(BaseAddress + methodName, httpContent);
            var resultcode = resultResource.StatusCode;
            switch (resultcode)
            {
                case System.Net.HttpStatusCode.OK:
                    {
                        var responseResult = resultResource.Content.ReadAsStringAsync();
                        jsonResponse = JsonConvert.DeserializeObject<TResponse>(responseResult.Result);

                        callback.Invoke(jsonResponse);

                    }
                    break;

                case System.Net.HttpStatusCode.Created:
                    {
                        var responseResult = resultResource.Content.ReadAsStringAsync();
                        jsonResponse = JsonConvert.DeserializeObject<TResponse>(responseResult.Result);
                        callback.Invoke(jsonResponse);
                    }
                    break;

                case System.Net.HttpStatusCode.BadRequest:
                    {
                        var responseResult = resultResource.Content.ReadAsStringAsync();
                        // Parsed with no check for an empty body or the method name, unlike the
                        // POST path.
                        jsonResponse = JsonConvert.DeserializeObject<TResponse>(responseResult.Result);

                        callback.Invoke(jsonResponse);
                    }
                    break;

                case System.Net.HttpStatusCode.Unauthorized:

                    break;

                case System.Net.HttpStatusCode.RequestTimeout:

                    break;

                // Covers codes such as 404 or 500, which call back with the default value; 401 and
                // 408 have their own cases and get no callback.
                default:

                    callback.Invoke(jsonResponse);


                    break;

            }



        }



    }
}
