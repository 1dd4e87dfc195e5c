/*
 * Registers MVC with JSON settings, an open CORS policy, a named HTTP client for the contact
 * service, MediatR handlers from the application assembly, and health checks, then builds the
 * request pipeline. Order in Configure matters: health checks answer before the exception and
 * authentication middleware, and every controller call needs Basic credentials.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Talneren.Loyalty.CardsMobile.WebApi.Infrastructure;
using System;

namespace Talneren.Loyalty.CardsMobile.WebApi
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }
        
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers(options =>
            {
                options.OutputFormatters.RemoveType<TextOutputFormatter>();
                // With this formatter a null action result becomes 204; once it is removed, the
                // JSON formatter writes null with 200 instead.
                options.OutputFormatters.RemoveType<HttpNoContentOutputFormatter>();
                // Model binding stops recording errors after four, which keeps validation
                // responses short.
                options.MaxModelValidationErrors = 4;
            })
            .AddJsonOptions(options =>
            {
                options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
                options.JsonSerializerOptions.IgnoreNullValues = true;
                options.JsonSerializerOptions.AllowTrailingCommas = true;
                options.JsonSerializerOptions.ReadCommentHandling = JsonCommentHandling.Skip;
                options.JsonSerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            });

            services.AddCors(options => options.AddPolicy("CorsPolicy", b => b.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader()));

            services.AddHttpClient("contact", c =>
            {
                // Both settings are read when the named client is first created; a missing
                // CONTACT_SERVICE_URL makes the Uri constructor throw at that point.
                c.BaseAddress = new Uri(Configuration["CONTACT_SERVICE_URL"]);
                c.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", Configuration["CONTACT_SERVICE_API_TOKEN"]);
            });

            // Handlers live in a separate assembly that is loaded here by name so MediatR can scan
            // it; the controllers only send requests, so without this scan no handler would be
            // found.
            var assembly = AppDomain.CurrentDomain.Load("Talneren.Loyalty.CardsMobile.Application");
            services.AddMediatR(assembly);

            services.AddHealthChecks();
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // First, so every response carries the CORS headers and a browser's preflight, which
            // has no credentials, is answered before authentication.
            app.UseCors("CorsPolicy");

            // Placed before authentication, so /health responds without credentials.
            app.UseHealthChecks("/health");

            app.UseExceptionMiddleware();

            // Runs inside the exception middleware but before routing, so unauthenticated requests
            // never reach a controller.
            app.UseBasicAuthentication(Configuration["API_USER"], Configuration["API_PASSWORD"]);

            app.UseRouting();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
