/*
 * Reads a card's contact and its chosen channels. The handler gets the whole card, turns a 404
 * into CARD_NOT_FOUND through ErrorOf and flattens the contact plus channels into one
 * ContactInfoDto. It fails with CARD_HAS_NO_CONTACT when the card exists but holds no contact.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Talneren.Loyalty.CardsMobile.Application.Commands.UpdateCommunications;

namespace Talneren.Loyalty.CardsMobile.Application.Queries.Contact
{
    public class CardInfoQuery : IRequest<Result<ContactInfoDto>>
    {
        public string CardNumber { get; set; }
    }

    public class ContactInfoDto : ContactDto
    {
        public CommunicationChannel[] Channels { get; set; }
    }

    public class CardInfoQueryHandler : ContactServiceHandler, IRequestHandler<CardInfoQuery, Result<ContactInfoDto>>
    {
        public CardInfoQueryHandler(IHttpClientFactory httpClientFactory) : base(httpClientFactory)
        {
        }

        public async Task<Result<ContactInfoDto>> Handle(CardInfoQuery request, CancellationToken cancellationToken)
        {
            var response = await CreateClient().GetAsync(CardPath(request.CardNumber), cancellationToken);
            var error = Result.ErrorOf(response, null);
            // The body is read only when there is no error; otherwise card stays null and the next
            // check returns that error.
            var card = error == null ? await response.Content.ReadFromJsonAsync<ContactCard>(cancellationToken: cancellationToken) : null;
            if (card?.Contact == null)
            {
                // For an unknown card the error stays CARD_NOT_FOUND, while a found card whose
                // Contact is null falls through to CARD_HAS_NO_CONTACT.
                return new Result<ContactInfoDto> { Error = error ?? Result.CardHasNoContact };
            }

            return new Result<ContactInfoDto>
            {
                Success = true,
                Data = new ContactInfoDto
                {
                    FirstName = card.Contact.FirstName,
                    LastName = card.Contact.LastName,
                    Email = card.Contact.Email,
                    Phone = card.Contact.Phone,
                    Channels = card.Channels
                }
            };
        }
    }
}
