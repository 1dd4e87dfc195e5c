/*
 * Exposes the loyalty card HTTP endpoints under v1/card and hands every request to the mediator as
 * a query or command object, so the controller holds no business logic itself. Route segments such
 * as cardNumber are copied onto the bound body command before it is sent, so the URL value wins
 * over any card number the client put in the body. Handlers that return a result with Success and
 * Error are turned into 200 or 422 with an Error body carrying only the code, while the other
 * actions return the handler's value directly. Authentication and exception handling happen in
 * middleware before these actions run.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Talneren.Loyalty.CardsMobile.WebApi.Infrastructure;
using Error = Talneren.Loyalty.CardsMobile.WebApi.Infrastructure.Error;
using Talneren.Loyalty.CardsMobile.Application;
using Talneren.Loyalty.CardsMobile.Application.Commands.AssignContact;
using Talneren.Loyalty.CardsMobile.Application.Commands.GenerateCard;
using Talneren.Loyalty.CardsMobile.Application.Commands.UpdateCommunications;
using Talneren.Loyalty.CardsMobile.Application.Commands.UpdateContact;
using Talneren.Loyalty.CardsMobile.Application.Queries.CardByContact;
using Talneren.Loyalty.CardsMobile.Application.Queries.Contact;
using Talneren.Loyalty.CardsMobile.Application.Queries.Promotions;
using Talneren.Loyalty.CardsMobile.Application.Queries.Purchases;

namespace Talneren.Loyalty.CardsMobile.WebApi.Controllers
{
    [Produces("application/json")]
    [Consumes("application/json")]
    [Route("v1/card/")]
    public class CardController : ControllerBase
    {
        /// <summary>
        /// The only dependency: each action builds one request object and awaits its single handler
        /// through it.
        /// </summary>
        private readonly IMediator _mediator;

        public CardController(IMediator mediator)
        {
            _mediator = mediator;
        }
        
/// <summary>
/// Provide the client application with the user's card number for this user.
/// </summary>
            [HttpGet]
            public async Task<CardResultDto> CardByContact([FromQuery] string msisdn,[FromQuery] string email)
            {
                // Both query values are optional on the URL and arrive as null when absent; the
                // handler decides what to do with them.
                return await _mediator.Send(new CardByContactQuery()
                {
                    Email = email,
                    Phone = msisdn
                });
            }
            
            [HttpGet("anonymous")]
            public async Task<string> GenerateCard()
            {
                // Sends a command with no input and returns the handler's string as the response
                // body.
                return await _mediator.Send(new GenerateCardCommand());
            }
            
            [HttpPost("anonymous/{cardNumber}")]
            public async Task<IActionResult> AssignNewCardForContact(string cardNumber,[FromBody] AssignContactCommand command)
            {
                command.CardNumber = cardNumber;
                var result = await _mediator.Send(command);
                if (result.Success)
                {
                    return Ok();
                }

                // Failure is reported as 422, not 400; Description stays null and the app's JSON
                // settings leave it out, so the body holds only the code.
                return StatusCode(StatusCodes.Status422UnprocessableEntity, new Error {Code = result.Error});
            }
            
            [HttpPost("provided/{cardNumber}")]
            public async Task<IActionResult> AssignExistsCardForContact(string cardNumber,[FromBody] AssignContactCommand command)
            {
                // Same command type and handler as the anonymous route; the two endpoints differ
                // only in their URL.
                command.CardNumber = cardNumber;
                var result = await _mediator.Send(command);
                if (result.Success)
                {
                    return Ok();
                }

                return StatusCode(StatusCodes.Status422UnprocessableEntity, new Error {Code = result.Error});
            }

            [HttpPut("{cardNumber}/communication")]
            public async Task UpdateCommunicationChannels(string cardNumber,[FromBody] UpdateCommunicationsCommand command)
            {
                command.CardNumber = cardNumber;
                // No result is read, so the client gets an empty success response unless the
                // handler throws, in which case the exception middleware turns it into 422.
                await _mediator.Send(command);
            }

/// <summary>
/// Update the contact details for the given card number.
/// </summary>
            [HttpPost("{cardNumber}")]
            public async Task<IActionResult> UpdateContact(string cardNumber, [FromBody] UpdateContactCommand command)
            {
                command.CardNumber = cardNumber;
                var response = await _mediator.Send(command);
                if (response.Success) {
                    return Ok();
                }

                return StatusCode(StatusCodes.Status422UnprocessableEntity, new Error {Code = response.Error});
            }
            
/// <summary>
/// Get attributes of a contact record. Obtain basic contact attribute data linked to the given cardNumber.
/// </summary>
            [HttpGet("{cardNumber}")]
            public async Task<IActionResult> GetCardInfo(string cardNumber)
            {
                var result = await _mediator.Send(new CardInfoQuery
                {
                    CardNumber = cardNumber
                });
                if (result.Success) {
                    // Only the payload is returned on success, not the wrapper with its Success
                    // flag.
                    return Ok(result.Data);
                }

                return StatusCode(StatusCodes.Status422UnprocessableEntity, new Error {Code = result.Error});
            }

/// <summary>
/// Get promotions for an individual.
/// </summary>
            [HttpGet("{cardNumber}/specials")]
            public async Task<PromotionDto[]> GetPromotions(string cardNumber)
            {
                return await _mediator.Send(new PromotionsQuery()
                {
                    CardNumber = cardNumber
                });
            }

/// <summary>
/// Get purchases by individual. Obtain the details of the purchases associated with an individual.
/// </summary>            
            [HttpGet("{cardNumber}/purchases")]
            public async Task<PurchasesDto[]> GetPurchases(string cardNumber, [FromQuery] string startDate, [FromQuery] string endDate)
            {
                // The start date is required and must match yyyy-MM-dd exactly; a single-digit
                // month or a missing value fails the parse, and the action then returns an empty
                // array without calling the handler.
                var isValidStartDate = DateTime.TryParseExact(startDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedStartDate);
                if (!isValidStartDate) return new PurchasesDto[]{};
                var query  = new PurchasesQuery()
                {
                    CardNumber = cardNumber,
                    StartDate = parsedStartDate
                };

                var isValidEndDate =
                    DateTime.TryParseExact(endDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedEndDate);
                // The end date is optional: when it is absent or malformed, EndDate is left unset
                // and the handler gets only the start.
                if (isValidEndDate)
                {
                    query.EndDate = parsedEndDate;
                }
                
                return await _mediator.Send(query);
            }
    }
}
