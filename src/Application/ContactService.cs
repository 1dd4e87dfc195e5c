using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Talneren.Loyalty.CardsMobile.Application.Commands.UpdateCommunications;
using Talneren.Loyalty.CardsMobile.Application.Queries.Promotions;
using Talneren.Loyalty.CardsMobile.Application.Queries.Purchases;

namespace Talneren.Loyalty.CardsMobile.Application
{
    public class ContactDto
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>
    /// A card as the contact service answers it.
    /// </summary>
    internal class ContactCard
    {
        public string CardNumber { get; set; }
        public ContactDto Contact { get; set; }
        public CommunicationChannel[] Channels { get; set; }
        public PromotionDto[] Promotions { get; set; }
        public PurchasesDto[] Purchases { get; set; }
    }

    /// <summary>
    /// Handlers reach the contact service through the "contact" client that Startup configures
    /// with its address and bearer token.
    /// </summary>
    public abstract class ContactServiceHandler
    {
        private readonly IHttpClientFactory _httpClientFactory;

        protected ContactServiceHandler(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        protected HttpClient CreateClient()
        {
            return _httpClientFactory.CreateClient("contact");
        }

        protected static string CardPath(string cardNumber)
        {
            return "cards/" + Uri.EscapeDataString(cardNumber);
        }

        /// <summary>
        /// Throws where the card is unknown.
        /// </summary>
        internal Task<ContactCard> GetCardAsync(string cardNumber, CancellationToken cancellationToken)
        {
            return CreateClient().GetFromJsonAsync<ContactCard>(CardPath(cardNumber), cancellationToken);
        }
    }
}
