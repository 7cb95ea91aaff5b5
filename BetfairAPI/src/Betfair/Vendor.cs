/*
 * Types of the vendor service: its error enum, request and response headers, and VendorService,
 * which holds connection settings only.
 */
namespace BetfairAPI.Betfair.Vendor.Services
{
    public enum APIErrorEnum
    {
        /// <summary>
        /// OK is 0, so a newly built header reads as OK.
        /// </summary>
        OK = 0,
        API_ERROR,
        NO_SESSION
    }

    public class APIRequestHeader
    {
        public string sessionToken { get; set; }
    }

    public class APIResponseHeader
    {
        public APIErrorEnum errorCode { get; set; }
        public string minorErrorCode { get; set; }
    }

    public class APIRequest
    {
        public APIRequestHeader header { get; set; }
    }

    public class APIResponse
    {
        public APIResponseHeader header { get; set; }
    }

    /// <summary>
    /// The vendor service's connection settings, shared by every vendor task.
    /// </summary>
    public class VendorService
    {
        public bool EnableDecompression { get; set; }

        public int Timeout { get; set; }
    }
}
