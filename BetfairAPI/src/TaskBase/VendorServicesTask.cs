
/*
 * Abstract base for tasks sent through one static VendorService, created once per closed generic
 * type with decompression on and a timeout of 60000. Before a call, PrepareHeader puts a new
 * header holding the session for BetdaqFlag.Value on the request; after it, ResponseHeaderError
 * logs and reports any header code other than OK.
 */
using BetfairAPI.Betfair.Vendor.Services;

namespace BetfairAPI.TaskBase
{
    public abstract class VendorServicesTask<T> : BetfairAPITask
    {
        protected static readonly VendorService VendorService;

        protected APIRequest Request
        {
            // The as-cast gives null rather than throwing when the held object is not an
            // APIRequest.
            get { return de as APIRequest; }
        }

        protected APIResponse Response
        {
            get { return base.Response as APIResponse; }
        }

        static VendorServicesTask()
        {
            VendorService = new VendorService();
            VendorService.EnableDecompression = true;
            VendorService.Timeout = 60000;
        }

        protected VendorServicesTask(BetfairAPI.Betfair.Vendor.Services.APIRequest request)
            : base(request, BetdaqFlag.Value)
        {
        }

        protected sealed override void PrepareHeader()
        {
            Request.header = new BetfairAPI.Betfair.Vendor.Services.APIRequestHeader();
            Request.header.sessionToken = GetSession(BetdaqFlag.Value);
        }

        protected sealed override bool ResponseHeaderError()
        {
            if (Response.header.errorCode != APIErrorEnum.OK)
            {
                LogResponseHeaderError(Response.header.errorCode.ToString(), Response.header.minorErrorCode);
                return true;
            }
            return false;
        }
    }

}
