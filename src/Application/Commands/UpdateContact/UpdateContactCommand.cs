/*
 * Replaces the contact of a card that already has one: the handler puts the contact fields to the
 * card's contact route. ErrorOf turns a 404 into CARD_NOT_FOUND, and a 409 (a card with no contact
 * yet) into CARD_HAS_NO_CONTACT.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Talneren.Loyalty.CardsMobile.Application.Commands.UpdateContact
{
    public class UpdateContactCommand : ContactDto, IRequest<Result>
    {
        public string CardNumber { get; set; }
    }

    public class UpdateContactCommandHandler : ContactServiceHandler, IRequestHandler<UpdateContactCommand, Result>
    {
        public UpdateContactCommandHandler(IHttpClientFactory httpClientFactory) : base(httpClientFactory)
        {
        }

        public async Task<Result> Handle(UpdateContactCommand request, CancellationToken cancellationToken)
        {
            // Typed as ContactDto so CardNumber stays out of the body.
            var response = await CreateClient().PutAsJsonAsync<ContactDto>(CardPath(request.CardNumber) + "/contact", request, cancellationToken);
            var error = Result.ErrorOf(response, Result.CardHasNoContact);
            return new Result { Success = error == null, Error = error };
        }
    }
}
