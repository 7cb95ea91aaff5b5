using System.Collections.Generic;
using BetfairAPI.ApiNg_Proxy;

namespace FenleVio.Forms.LoginCommands
{
    /// <summary>
    /// What the licence check reads from the login window and the answers it leaves there.
    /// </summary>
    public interface ILoginData
    {
        string AppKey { get; }

        List<SubscriptionHistory> SubscriptionHistoryList { get; set; }

        string NewSubscriptionToken { get; set; }

        bool Terminate { get; set; }

        bool ShowPaymentPage { get; set; }

        bool ShowExpiryWarning { get; set; }
    }
}
