/*
 * Assigns a contact to a card that has none: the handler posts the request's contact fields to the
 * card's contact route, and ErrorOf maps the contact service's 404 to CARD_NOT_FOUND and its 409
 * to CARD_HAS_CONTACT.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Talneren.Loyalty.CardsMobile.Application.Commands.AssignContact
{
    public class AssignContactCommand : ContactDto, IRequest<Result>
    {
        public string CardNumber { get; set; }
    }

    public class AssignContactCommandHandler : ContactServiceHandler, IRequestHandler<AssignContactCommand, Result>
    {
        public AssignContactCommandHandler(IHttpClientFactory httpClientFactory) : base(httpClientFactory)
        {
        }

        public async Task<Result> Handle(AssignContactCommand request, CancellationToken cancellationToken)
        {
            // The ContactDto type argument makes the serializer write only the contact fields, so
            // CardNumber goes in the path and not in the body.
            var response = await CreateClient().PostAsJsonAsync<ContactDto>(CardPath(request.CardNumber) + "/contact", request, cancellationToken);
            var error = Result.ErrorOf(response, Result.CardHasContact);
            return new Result { Success = error == null, Error = error };
        }
    }
}
