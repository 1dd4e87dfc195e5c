/*
 * Guards the whole pipeline with HTTP Basic credentials fixed at startup. The extension registers
 * the middleware with the user and password, the middleware computes their Base64 form once, and
 * each request passes on only when the Authorization header's parameter equals it.
 */
using System;
using Microsoft.AspNetCore.Builder;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Talneren.Loyalty.CardsMobile.WebApi.Infrastructure
{
    public static class BasicAuthenticationExtensions
    {
        public static IApplicationBuilder UseBasicAuthentication(this IApplicationBuilder builder, string user,
            string password)
        {
            return builder.UseMiddleware<BasicAuthenticationMiddleware>(user, password);
        }
    }

    public class BasicAuthenticationMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly string _authToken;

        public BasicAuthenticationMiddleware(RequestDelegate next, string user, string password)
        {
            _next = next;
            _authToken = Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        }

        public async Task Invoke(HttpContext context)
        {
            if (context.Request.Headers.TryGetValue(HeaderNames.Authorization, out var header))
            {
                if (AuthenticationHeaderValue.TryParse(header, out var headerValue))
                {
                     // Only the encoded credential is compared, not the scheme name, so the header
                     // must carry the Base64 of user:password in UTF-8.
                     if (headerValue.Parameter == _authToken)
                     { 
                        await _next(context);
                        return;
                     }
                }
            }
            Fail(context);
        }

        private void Fail(HttpContext context)
        {
            // Sets 401 and ends the request with an empty body; nothing later in the pipeline
            // runs.
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        }
    }
}
