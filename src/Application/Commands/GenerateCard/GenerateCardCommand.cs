/*
 * Creates a new card with no contact by posting an empty request to the contact service, then
 * answers the number of the card it returns. A failing status throws from EnsureSuccessStatusCode,
 * so this command has no error Result.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Talneren.Loyalty.CardsMobile.Application.Commands.GenerateCard
{
    public class GenerateCardCommand : IRequest<string>
    {
    }

    public class GenerateCardCommandHandler : ContactServiceHandler, IRequestHandler<GenerateCardCommand, string>
    {
        public GenerateCardCommandHandler(IHttpClientFactory httpClientFactory) : base(httpClientFactory)
        {
        }

        public async Task<string> Handle(GenerateCardCommand request, CancellationToken cancellationToken)
        {
            var response = await CreateClient().PostAsync("cards", null, cancellationToken);
            response.EnsureSuccessStatusCode();
            var card = await response.Content.ReadFromJsonAsync<ContactCard>(cancellationToken: cancellationToken);
            return card.CardNumber;
        }
    }
}
