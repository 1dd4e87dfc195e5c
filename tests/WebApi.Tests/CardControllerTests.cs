/*
 * Exercises the Web API's card routes end to end through Api, comparing exact status codes and
 * JSON bodies. Each test builds its own Api, so card changes made in one test never reach another.
 * Tests that pass false check authentication, CORS, health and error handling without a contact
 * service. The rest assign, update and read contacts, channels, promotions and purchases against
 * the contact service.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Talneren.Loyalty.CardsMobile.WebApi.Tests
{
    public class CardControllerTests
    {
        /// <summary>
        /// A card the contact service knows from the start. It has no contact until a test assigns
        /// one, and it holds purchases on the days the Purchases theory expects.
        /// </summary>
        private const string Provided = "2000000000017";
        /// <summary>
        /// The field order matches the API's output, so Ann.Substring(1) drops the opening brace
        /// and can follow "channels" in an expected body.
        /// </summary>
        private const string Ann = "{\"firstName\":\"Ann\",\"lastName\":\"Lee\",\"email\":\"ann@example.com\",\"phone\":\"4670123\"}";

        private static async Task<string> NewCard(Api api)
        {
            var (status, body) = await api.Send("GET", "v1/card/anonymous");
            Assert.Equal(HttpStatusCode.OK, status);
            // The anonymous route answers the card number as a JSON string, so deserializing
            // strips its quotes.
            return JsonSerializer.Deserialize<string>(body);
        }

        [Fact]
        public async Task Health_AnswersWithoutCredentials()
        {
            using var api = new Api(false);
            Assert.Equal((HttpStatusCode.OK, "Healthy"), await api.Send("GET", "/health", credentials: null));
        }

        [Fact]
        public async Task BasicAuthentication_RefusesMissingOrWrongCredentials()
        {
            using var api = new Api(false);
            // Missing and wrong credentials both get 401 with an empty body; the same request with
            // the right credentials then passes.
            Assert.Equal((HttpStatusCode.Unauthorized, ""), await api.Send("GET", "v1/card/1/purchases", credentials: null));
            Assert.Equal((HttpStatusCode.Unauthorized, ""), await api.Send("GET", "v1/card/1/purchases", credentials: "user:wrong"));
            Assert.Equal((HttpStatusCode.OK, "[]"), await api.Send("GET", "v1/card/1/purchases"));
        }

        [Fact]
        public async Task Cors_AnswersAPreflightWithoutCredentialsAndMarksResponses()
        {
            using var api = new Api(false);
            // The preflight carries no credentials and still gets 204 with
            // Access-Control-Allow-Origin set to *.
            var preflight = new HttpRequestMessage(HttpMethod.Options, "v1/card/1/purchases");
            preflight.Headers.Add("Origin", "http://app.example");
            preflight.Headers.Add("Access-Control-Request-Method", "GET");
            var response = await api.Client.SendAsync(preflight);
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            // An ordinary cross-origin request is marked with the same header.
            var get = new HttpRequestMessage(HttpMethod.Get, "/health");
            get.Headers.Add("Origin", "http://app.example");
            response = await api.Client.SendAsync(get);
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        [Fact]
        public async Task ExceptionMiddleware_AnswersAnExceptionWith422Json()
        {
            using var api = new Api(false);
            // With no contact service, generating a card fails. The failure is expected as 422
            // with code 123 and a non-empty description.
            var (status, body) = await api.Send("GET", "v1/card/anonymous");
            Assert.Equal(HttpStatusCode.UnprocessableEntity, status);
            var error = JsonDocument.Parse(body).RootElement;
            Assert.Equal("123", error.GetProperty("code").GetString());
            Assert.NotEmpty(error.GetProperty("description").GetString());
        }

        [Fact]
        public async Task Purchases_MalformedStartDate_AnswersEmptyWithoutMediator()
        {
            using var api = new Api(false);
            // startDate 2026-1-01 has a one-digit month. It is expected to give 200 and [] even
            // though no contact service is set up.
            Assert.Equal((HttpStatusCode.OK, "[]"), await api.Send("GET", "v1/card/1/purchases?startDate=2026-1-01"));
        }

        [Fact]
        public async Task GenerateCard_MakesANewCardWithNoContact()
        {
            using var api = new Api();
            var card = await NewCard(api);
            // Two calls give two different numbers.
            Assert.NotEqual(card, await NewCard(api));
            // A fresh card has no contact, so reading it gives CARD_HAS_NO_CONTACT.
            Assert.Equal((HttpStatusCode.UnprocessableEntity, "{\"code\":\"CARD_HAS_NO_CONTACT\"}"), await api.Send("GET", "v1/card/" + card));
        }

        [Fact]
        public async Task AssignContact_OnAnonymousAndProvidedCards()
        {
            using var api = new Api();
            var card = await NewCard(api);
            Assert.Equal((HttpStatusCode.OK, ""), await api.Send("POST", "v1/card/anonymous/" + card, Ann));
            Assert.Equal((HttpStatusCode.OK, ""), await api.Send("POST", "v1/card/provided/" + Provided, Ann));
            // Channels default to an empty array and come before the contact fields in the body.
            Assert.Equal((HttpStatusCode.OK, "{\"channels\":[]," + Ann.Substring(1)), await api.Send("GET", "v1/card/" + Provided));
            // Assigning a second time meets the contact service's 409, which is answered as
            // CARD_HAS_CONTACT.
            Assert.Equal((HttpStatusCode.UnprocessableEntity, "{\"code\":\"CARD_HAS_CONTACT\"}"), await api.Send("POST", "v1/card/provided/" + Provided, Ann));
            // Card 1 is unknown, so the 404 becomes CARD_NOT_FOUND.
            Assert.Equal((HttpStatusCode.UnprocessableEntity, "{\"code\":\"CARD_NOT_FOUND\"}"), await api.Send("POST", "v1/card/provided/1", Ann));
        }

        [Fact]
        public async Task CardByContact_SearchesByPhoneElseByEmail()
        {
            using var api = new Api();
            await api.Send("POST", "v1/card/provided/" + Provided, Ann);
            var found = (HttpStatusCode.OK, "{\"cardNumber\":\"" + Provided + "\"}");
            // msisdn carries the phone; it matches, so the other email is ignored.
            Assert.Equal(found, await api.Send("GET", "v1/card/?msisdn=4670123&email=other@example.com"));
            Assert.Equal(found, await api.Send("GET", "v1/card/?email=ann@example.com"));
            // A wrong phone finds nothing even with Ann's email, because only the phone is
            // searched when one is given.
            Assert.Equal((HttpStatusCode.OK, "null"), await api.Send("GET", "v1/card/?msisdn=4670999&email=ann@example.com"));
            // With neither phone nor email the answer is null and no search is made.
            Assert.Equal((HttpStatusCode.OK, "null"), await api.Send("GET", "v1/card/"));
        }

        [Fact]
        public async Task UpdateContact_ChangesTheCardsContact()
        {
            using var api = new Api();
            var bo = "{\"firstName\":\"Bo\",\"lastName\":\"Berg\",\"email\":\"bo@example.com\",\"phone\":\"4670999\"}";
            // Before any contact is assigned, updating meets a 409, which is answered as
            // CARD_HAS_NO_CONTACT.
            Assert.Equal((HttpStatusCode.UnprocessableEntity, "{\"code\":\"CARD_HAS_NO_CONTACT\"}"), await api.Send("POST", "v1/card/" + Provided, bo));
            await api.Send("POST", "v1/card/provided/" + Provided, Ann);
            Assert.Equal((HttpStatusCode.OK, ""), await api.Send("POST", "v1/card/" + Provided, bo));
            Assert.Equal((HttpStatusCode.OK, "{\"channels\":[]," + bo.Substring(1)), await api.Send("GET", "v1/card/" + Provided));
        }

        [Fact]
        public async Task UpdateCommunications_ShowsInCardInfo()
        {
            using var api = new Api();
            await api.Send("POST", "v1/card/provided/" + Provided, Ann);
            var channels = "{\"channels\":[\"Email\",\"Sms\"]}";
            Assert.Equal((HttpStatusCode.OK, ""), await api.Send("PUT", "v1/card/" + Provided + "/communication", channels));
            // Channels travel as enum member names and appear in the card's info in the order they
            // were sent.
            Assert.Equal((HttpStatusCode.OK, "{\"channels\":[\"Email\",\"Sms\"]," + Ann.Substring(1)), await api.Send("GET", "v1/card/" + Provided));
            // Setting channels on an unknown card throws in the handler, so the answer comes back
            // as code 123 with a description. Reading the same card at the end gives
            // CARD_NOT_FOUND instead.
            var (status, body) = await api.Send("PUT", "v1/card/1/communication", channels);
            Assert.Equal(HttpStatusCode.UnprocessableEntity, status);
            Assert.StartsWith("{\"code\":\"123\",\"description\":", body);
            Assert.Equal((HttpStatusCode.UnprocessableEntity, "{\"code\":\"CARD_NOT_FOUND\"}"), await api.Send("GET", "v1/card/1"));
        }

        [Fact]
        public async Task Promotions_AnswersTheCardsPromotions()
        {
            using var api = new Api();
            // Card 2000000000024 is expected to hold exactly this one promotion.
            Assert.Equal((HttpStatusCode.OK, "[{\"id\":3,\"title\":\"Ten percent off\",\"description\":\"Ten percent off fresh bread.\",\"endDate\":\"2027-03-15T00:00:00\"}]"),
                await api.Send("GET", "v1/card/2000000000024/specials"));
            // An unknown card makes GetCardAsync throw, so the answer is the 422 error with code
            // 123.
            var (status, body) = await api.Send("GET", "v1/card/1/specials");
            Assert.Equal(HttpStatusCode.UnprocessableEntity, status);
            Assert.StartsWith("{\"code\":\"123\"", body);
        }

        /// <summary>
        /// Only the first ten characters of each date, the calendar day, are compared. With endDate
        /// 2026-11-15 the purchase on that day stays in, and without an endDate the one on
        /// 2026-12-01 is added.
        /// </summary>
        [Theory]
        [InlineData("startDate=2026-11-01&endDate=2026-11-15", "2026-11-01,2026-11-15")]
        [InlineData("startDate=2026-11-01", "2026-11-01,2026-11-15,2026-12-01")]
        public async Task Purchases_AnswersThoseFromStartToEndDate(string dates, string expected)
        {
            using var api = new Api();
            var (status, body) = await api.Send("GET", "v1/card/" + Provided + "/purchases?" + dates);
            Assert.Equal(HttpStatusCode.OK, status);
            var purchases = JsonDocument.Parse(body).RootElement.EnumerateArray();
            Assert.Equal(expected, string.Join(",", purchases.Select(p => p.GetProperty("date").GetString().Substring(0, 10))));
        }
    }
}
