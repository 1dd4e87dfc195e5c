/*
 * Turns any exception thrown by later middleware or controllers into a 422 response whose JSON
 * body is an Error with camel-cased names. Error is also the failure body the controllers return
 * themselves, so both paths share one shape.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Talneren.Loyalty.CardsMobile.WebApi.Infrastructure
{
    public class Error
    {
        public Error(Exception e)
        {
            // Every caught exception gets this same fixed code; the exception message goes into
            // Description.
            Code = "123";
            Description = e.Message;
        }

        public Error() { }

        public String Code { get; set; }
        public String Description { get; set; }
    }
    
    public class ExceptionMiddleware
    {
        private readonly RequestDelegate _next;
        /// <summary>
        /// Null properties are left out, so an Error without a Description serializes with just the
        /// code.
        /// </summary>
        private static readonly JsonSerializerOptions JsonSettings = new JsonSerializerOptions()
        {
            IgnoreNullValues = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        public ExceptionMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            try
            {
                // Only work registered after this middleware is covered, so its position in
                // Startup decides which failures become 422.
                await _next(context);
            }
            catch (Exception e)
            {
                context.Response.StatusCode = StatusCodes.Status422UnprocessableEntity;
                context.Response.ContentType = "application/json";
                string body = JsonSerializer.Serialize(new Error(e), JsonSettings);
                await context.Response.WriteAsync(body);
            }
        }
    }
    
    public static class ExceptionMiddlewareExtensions
    {
        public static IApplicationBuilder UseExceptionMiddleware(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<ExceptionMiddleware>();
        }
    }
}
