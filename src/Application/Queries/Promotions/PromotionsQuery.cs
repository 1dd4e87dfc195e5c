/*
 * Answers a card's promotions by fetching the whole card through GetCardAsync and returning its
 * Promotions array unchanged.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Talneren.Loyalty.CardsMobile.Application.Queries.Promotions
{
    public class PromotionsQuery : IRequest<PromotionDto[]>
    {
        public string CardNumber { get; set; }
    }

    public class PromotionDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class PromotionsQueryHandler : ContactServiceHandler, IRequestHandler<PromotionsQuery, PromotionDto[]>
    {
        public PromotionsQueryHandler(IHttpClientFactory httpClientFactory) : base(httpClientFactory)
        {
        }

        public async Task<PromotionDto[]> Handle(PromotionsQuery request, CancellationToken cancellationToken)
        {
            // GetFromJsonAsync throws on a failing status, so an unknown card ends in an exception
            // rather than an empty array.
            var card = await GetCardAsync(request.CardNumber, cancellationToken);
            return card.Promotions;
        }
    }
}
