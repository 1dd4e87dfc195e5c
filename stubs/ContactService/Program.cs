// A stand-in for the outside contact service, which can't be had here. It serves the routes that
// the Application handlers call through the "contact" HttpClient, from cards kept in memory. The
// cards it knows from the start (the provided cards, with their promotions and purchases) are read
// from the JSON file that the setting CARDS_FILE names, cards.json beside this file by default.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Talneren.Loyalty.CardsMobile.ContactService
{
    public class Contact
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }

    public class Card
    {
        public string CardNumber { get; set; }
        public Contact Contact { get; set; }
        public string[] Channels { get; set; } = [];
        public JsonElement[] Promotions { get; set; } = [];
        public JsonElement[] Purchases { get; set; } = [];
    }

    public class Program
    {
        public static void Main(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var file = Path.Combine(app.Environment.ContentRootPath, app.Configuration["CARDS_FILE"] ?? "cards.json");
            var provided = JsonSerializer.Deserialize<Card[]>(File.ReadAllText(file), JsonSerializerOptions.Web);
            var cards = new ConcurrentDictionary<string, Card>(provided.ToDictionary(c => c.CardNumber));
            var authorization = "Bearer " + app.Configuration["CONTACT_SERVICE_API_TOKEN"];

            // 404 for an unknown card, 409 where the card is not in the state that the change needs.
            IResult Change(string cardNumber, Func<Card, bool> allowed, Action<Card> change)
            {
                if (!cards.TryGetValue(cardNumber, out var card))
                {
                    return Results.NotFound();
                }

                lock (card)
                {
                    if (!allowed(card))
                    {
                        return Results.Conflict();
                    }

                    change(card);
                }

                return Results.Ok();
            }

            app.Use(async (context, next) =>
            {
                if (context.Request.Headers.Authorization != authorization)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }

                await next();
            });

            app.MapPost("/cards", () =>
            {
                var card = new Card();
                do
                {
                    card.CardNumber = Random.Shared.NextInt64(1_000_000_000_000, 10_000_000_000_000).ToString();
                }
                while (!cards.TryAdd(card.CardNumber, card));

                return card;
            });
            app.MapGet("/cards", (string phone, string email) =>
                cards.Values.FirstOrDefault(c => c.Contact != null
                    && (phone == null || c.Contact.Phone == phone)
                    && (email == null || c.Contact.Email == email)) is Card card ? Results.Ok(card) : Results.NotFound());
            app.MapGet("/cards/{cardNumber}", (string cardNumber) =>
                cards.TryGetValue(cardNumber, out var card) ? Results.Ok(card) : Results.NotFound());
            app.MapPost("/cards/{cardNumber}/contact", (string cardNumber, Contact contact) =>
                Change(cardNumber, card => card.Contact == null, card => card.Contact = contact));
            app.MapPut("/cards/{cardNumber}/contact", (string cardNumber, Contact contact) =>
                Change(cardNumber, card => card.Contact != null, card => card.Contact = contact));
            app.MapPut("/cards/{cardNumber}/channels", (string cardNumber, [FromBody] string[] channels) =>
                Change(cardNumber, card => true, card => card.Channels = channels));
            app.Run();
        }
    }
}
