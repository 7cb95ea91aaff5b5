/*
 * Fetches the logged-in account's profile through BFGlobalService.viewProfile. Only an OK header
 * replaces Response and raises DataRetrieved, and Instance is the single object, since the
 * constructor is private.
 */
using BetfairAPI.Betfair.Sports.Global;
using BetfairAPI.TaskBase;
using FenleVio;

namespace BetfairAPI.SportsGolbalTasks
{
    /// <summary>
    /// Reads the logged-in Betfair account's names; DataRetrieved is raised once they are read.
    /// </summary>
    public class ViewProfileTask : SportsGlobalTask<ViewProfileTask>
    {
        public static readonly ViewProfileTask Instance = new ViewProfileTask();

        public static readonly VoidEvent DataRetrieved = new VoidEvent();

        ViewProfileTask()
            : base(new ViewProfileReq(), ProductExchange.Betfair)
        {
        }

        public new ViewProfileResp Response { get; private set; }

        public string FullName
        {
            // Empty parts are trimmed off, so a first name "Ann" with an empty surname gives
            // "Ann". FullName is null until a call succeeds.
            get { return Response == null ? null : (Response.firstName + " " + Response.surname).Trim(); }
        }

        protected override object Call()
        {
            var response = BFGlobalService.viewProfile(Request as ViewProfileReq);
            // A failed call keeps the earlier Response and raises no event, but its response is
            // still returned.
            if (response.header.errorCode == APIErrorEnum.OK)
            {
                // Response is stored before the event fires, so handlers read the new names.
                Response = response;
                DataRetrieved.TriggerEvent();
            }
            return response;
        }
    }
}
