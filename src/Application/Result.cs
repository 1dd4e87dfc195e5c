using System.Net;
using System.Net.Http;

namespace Talneren.Loyalty.CardsMobile.Application
{
    /// <summary>
    /// The answer of a request that can fail: Success, or Error holding a short code that says why.
    /// </summary>
    public class Result
    {
        public const string CardNotFound = "CARD_NOT_FOUND";
        public const string CardHasContact = "CARD_HAS_CONTACT";
        public const string CardHasNoContact = "CARD_HAS_NO_CONTACT";

        public bool Success { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// The code for the contact service's answer: none for success, CardNotFound for 404 and
        /// conflictCode for 409. Any other failure throws.
        /// </summary>
        public static string ErrorOf(HttpResponseMessage response, string conflictCode)
        {
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return CardNotFound;
            }

            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                return conflictCode;
            }

            response.EnsureSuccessStatusCode();
            return null;
        }
    }

    public class Result<T> : Result
    {
        public T Data { get; set; }
    }
}
