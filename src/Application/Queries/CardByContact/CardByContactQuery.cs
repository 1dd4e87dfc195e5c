/*
 * Finds the card whose contact has a given phone or email by querying the contact service's card
 * list. The handler builds a single search term and answers null when there is no term or the
 * service answers 404. Otherwise it reads only the card number from the answer.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Talneren.Loyalty.CardsMobile.Application.Queries.CardByContact
{
    public class CardByContactQuery : IRequest<CardResultDto>
    {
        public string Email { get; set; }
        public string Phone { get; set; }
    }

    public class CardResultDto
    {
        public string CardNumber { get; set; }
    }

    public class CardByContactQueryHandler : ContactServiceHandler, IRequestHandler<CardByContactQuery, CardResultDto>
    {
        public CardByContactQueryHandler(IHttpClientFactory httpClientFactory) : base(httpClientFactory)
        {
        }

        /// <summary>
        /// Looks the card up by phone where one is given, else by email. No contact found: null.
        /// </summary>
        public async Task<CardResultDto> Handle(CardByContactQuery request, CancellationToken cancellationToken)
        {
            // Phone wins when both are set: Phone "4670123" with any Email gives "phone=4670123"
            // and the email is not sent, so a matching email cannot make up for a wrong phone.
            var search = request.Phone != null ? "phone=" + Uri.EscapeDataString(request.Phone)
                : request.Email != null ? "email=" + Uri.EscapeDataString(request.Email)
                : null;
            if (search == null)
            {
                return null;
            }

            var response = await CreateClient().GetAsync("cards?" + search, cancellationToken);
            // 404 means no card has that contact; this is answered as null instead of throwing.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<CardResultDto>(cancellationToken: cancellationToken);
        }
    }
}
