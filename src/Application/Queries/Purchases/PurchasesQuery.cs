/*
 * Answers a card's purchases within a date range: the handler fetches the whole card through
 * GetCardAsync and filters its purchases in memory by calendar day.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Talneren.Loyalty.CardsMobile.Application.Queries.Purchases
{
    public class PurchasesQuery : IRequest<PurchasesDto[]>
    {
        public string CardNumber { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class PurchasesDto
    {
        public DateTime Date { get; set; }
        public string Shop { get; set; }
        public decimal Amount { get; set; }
    }

    public class PurchasesQueryHandler : ContactServiceHandler, IRequestHandler<PurchasesQuery, PurchasesDto[]>
    {
        public PurchasesQueryHandler(IHttpClientFactory httpClientFactory) : base(httpClientFactory)
        {
        }

        /// <summary>
        /// The purchases from StartDate to EndDate, both days included. An EndDate left at its
        /// default sets no end.
        /// </summary>
        public async Task<PurchasesDto[]> Handle(PurchasesQuery request, CancellationToken cancellationToken)
        {
            var card = await GetCardAsync(request.CardNumber, cancellationToken);
            // p.Date.Date drops the time of day, so the end day counts whole. With StartDate
            // 2026-11-01 and EndDate 2026-11-15, a purchase at 2026-11-15T14:00 compares as
            // 2026-11-15 and is kept. A StartDate left at its default of 0001-01-01 lets every
            // purchase pass the first test.
            return card.Purchases
                .Where(p => p.Date.Date >= request.StartDate && (request.EndDate == default || p.Date.Date <= request.EndDate))
                .ToArray();
        }
    }
}
