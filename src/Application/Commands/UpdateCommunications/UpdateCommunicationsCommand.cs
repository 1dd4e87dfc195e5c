using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Talneren.Loyalty.CardsMobile.Application.Commands.UpdateCommunications
{
    /// <summary>
    /// A channel the contact agrees to be reached on, sent by member name.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum CommunicationChannel
    {
        Email,
        Sms,
        Push
    }

    /// <summary>
    /// IRequest&lt;Unit&gt;, not IRequest: the served MediatR.Contracts is 2.0.1, whose IRequest MediatR 11 does not handle.
    /// </summary>
    public class UpdateCommunicationsCommand : IRequest<Unit>
    {
        public string CardNumber { get; set; }
        public CommunicationChannel[] Channels { get; set; }
    }

    public class UpdateCommunicationsCommandHandler : ContactServiceHandler, IRequestHandler<UpdateCommunicationsCommand>
    {
        public UpdateCommunicationsCommandHandler(IHttpClientFactory httpClientFactory) : base(httpClientFactory)
        {
        }

        /// <summary>
        /// The controller has no answer to report a failure with, so an unknown card throws.
        /// </summary>
        public async Task<Unit> Handle(UpdateCommunicationsCommand request, CancellationToken cancellationToken)
        {
            var response = await CreateClient().PutAsJsonAsync(CardPath(request.CardNumber) + "/channels", request.Channels, cancellationToken);
            response.EnsureSuccessStatusCode();
            return Unit.Value;
        }
    }
}
