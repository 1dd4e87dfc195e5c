/*
 * Runs the Web API in process for tests and, when asked, the contact service as well, then sends
 * requests to the API with Basic credentials. The API's "contact" client gets a primary handler
 * from the contact service's test server, so its calls stay in memory. Both hosts get the same
 * token setting, so the bearer header that Startup adds matches what the contact service checks.
 * Each Api builds its own contact service, which reads its cards afresh at start, so tests share
 * no card state.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Loyalty.CardsMobile.WebApi;

namespace Talneren.Loyalty.CardsMobile.WebApi.Tests
{
    /// <summary>
    /// The real Program and Startup in process, with Basic credentials user:password and, unless
    /// left out, the contact service's stand-in behind the "contact" client.
    /// </summary>
    public sealed class Api : IDisposable
    {
        private readonly WebApplicationFactory<ContactService.Program> _contactService;
        private readonly WebApplicationFactory<Program> _api;
        private readonly HttpClient _client;

        public Api(bool withContactService = true)
        {
            _contactService = new WebApplicationFactory<ContactService.Program>()
                .WithWebHostBuilder(b => b.UseSetting("CONTACT_SERVICE_API_TOKEN", "token"));
            _api = new WebApplicationFactory<Program>().WithWebHostBuilder(b =>
            {
                b.UseSetting("API_USER", "user");
                b.UseSetting("API_PASSWORD", "password");
                // Without these settings the API has no contact service address, token or
                // in-memory handler. The tests that pass false use only routes that need none of
                // them or that are expected to fail.
                if (withContactService)
                {
                    b.UseSetting("CONTACT_SERVICE_URL", "http://localhost/");
                    b.UseSetting("CONTACT_SERVICE_API_TOKEN", "token");
                    // The lambda runs when the client's handler is first built, and reading Server
                    // at that point starts the contact service host.
                    b.ConfigureTestServices(s => s.AddHttpClient("contact")
                        .ConfigurePrimaryHttpMessageHandler(() => _contactService.Server.CreateHandler()));
                }
            });
            _client = _api.CreateClient();
        }

        public HttpClient Client => _client;

        public async Task<(HttpStatusCode Status, string Body)> Send(string method, string url, string json = null, string credentials = "user:password")
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url);
            if (credentials != null)
            {
                // Passing null credentials sends no Authorization header, for the tests of refused
                // or open routes.
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
            }

            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            var response = await _client.SendAsync(request);
            // A response with no body gives an empty string, which the tests compare against
            // directly.
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Disposes the API before the contact service that its client calls into.
        /// </summary>
        public void Dispose()
        {
            _api.Dispose();
            _contactService.Dispose();
        }
    }
}
