/*
 * Sends JSON requests to the backend and wraps every reply in an OperationResult instead of
 * throwing. All calls go through SendAsync, which attaches the stored bearer token when one exists
 * and sorts each status into auth failure, server error, success or other, reading an error
 * message from the body of any unsuccessful reply. LoginAsync stores the returned token and
 * LogoutAsync clears it, so every later call uses the current session.
 */
using dradetra.Properties;
using dradetra.Services.DTOs.Authentication;
using dradetra.Services.DTOs.Feedback;
using dradetra.Services.DTOs.Shared;
using dradetra.Services.helper;
using dradetra.Util.Security;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace dradetra.Services
{
    /// <summary>
    /// HTTP client of the backend at the api_url setting. The token from LoginAsync is kept through
    /// SecureSettingApp and sent on the later calls.
    /// </summary>
    public class dradetraAPI : Ii2vpnAPI
    {
        private readonly HttpClient _client;

        public dradetraAPI()
        {
            // Paths like "login" are resolved against api_url by URI rules: a base ending in
            // "/api/" gives "/api/login", while without the final slash the "api" segment is
            // replaced; a call over 30 seconds ends as TaskCanceledException.
            _client = new HttpClient { BaseAddress = new Uri(Settings.Default.api_url), Timeout = TimeSpan.FromSeconds(30) };
        }

        public Task<OperationResult<GuestUser>> GenerateGuestUserAsync() => SendAsync<GuestUser>(HttpMethod.Post, "guest");

        public async Task<OperationResult<LoginDto>> LoginAsync(string email, string password)
        {
            var result = await SendAsync<LoginDto>(HttpMethod.Post, "login", new { email, password }).ConfigureAwait(false);
            // Only a successful reply saves the token; a failed login keeps the previous one.
            if (result.IsFine)
                SecureSettingApp.SaveToken(result.Content.token);
            return result;
        }

        public Task<OperationResult<ApplicationDataDto>> ApplicationDataAsync() => SendAsync<ApplicationDataDto>(HttpMethod.Get, "application-data");

        public Task<OperationResult<FeedbackDto>> FeedbackAsync(string name, string email, string content) =>
            SendAsync<FeedbackDto>(HttpMethod.Post, "feedback", new { name, email, content });

        public async Task<OperationResult<LogoutDto>> LogoutAsync()
        {
            var result = await SendAsync<LogoutDto>(HttpMethod.Post, "logout").ConfigureAwait(false);
            // The token is cleared only when the logout succeeds; SaveToken(null) stores an empty
            // value.
            if (result.IsFine)
                SecureSettingApp.SaveToken(null);
            return result;
        }

        public Task<OperationResult<ErrorMessageDto>> ChangePasswordAsync(string password, string new_password, string confirmation_password) =>
            SendAsync<ErrorMessageDto>(HttpMethod.Post, "change-password", new { password, new_password, confirmation_password });

        public Task<OperationResult<ErrorMessageContainterDto>> DeleteAsync(string password) =>
            SendAsync<ErrorMessageContainterDto>(HttpMethod.Post, "delete", new { password });

        private async Task<OperationResult<T>> SendAsync<T>(HttpMethod method, string path, object body = null)
        {
            var result = new OperationResult<T>();
            try
            {
                using (var request = new HttpRequestMessage(method, path))
                {
                    // Read on every request, so a login or logout in between applies to the next
                    // call.
                    var token = SecureSettingApp.GetToken();
                    if (!string.IsNullOrEmpty(token))
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // Every non-GET request carries a JSON body, {} when none is given.
                    if (method != HttpMethod.Get)
                        request.Content = new StringContent(JsonConvert.SerializeObject(body ?? new object()), Encoding.UTF8, "application/json");

                    using (var response = await _client.SendAsync(request).ConfigureAwait(false))
                    {
                        var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var status = (int)response.StatusCode;
                        // 401 and 403 set IsAuth false, 500 and above set the HTTP exception
                        // flags, and any other failure such as 404 sets no flag, leaving only
                        // IsFine false and the error message.
                        if (status == 401 || status == 403)
                            result.IsAuth = false;
                        else if (status >= 500)
                            result.HasException = result.IsHttpException = true;
                        else if (response.IsSuccessStatusCode)
                        {
                            // A body that does not fit T throws JsonException, caught below as
                            // HasException with IsFine still false.
                            result.Content = JsonConvert.DeserializeObject<T>(text);
                            result.IsFine = true;
                        }
                        // Every unsuccessful reply, auth and server errors included, gets its
                        // message read from the body.
                        if (!result.IsFine)
                            result.ErrorMessage = MessageOf(text);
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // Network failures and the 30-second timeout also mark the network as unavailable.
                result.HasException = result.IsHttpException = true;
                result.IsNetworkAvailable = false;
            }
            catch (JsonException)
            {
                // Only reached when a successful body cannot be read as T.
                result.HasException = true;
            }
            return result;
        }

        private static string MessageOf(string text)
        {
            // Returns null for an empty, non-JSON or message-less body.
            try { return JsonConvert.DeserializeObject<ErrorMessageDto>(text)?.message; }
            catch (JsonException) { return null; }
        }

        public void Dispose() => _client.Dispose();
    }
}
