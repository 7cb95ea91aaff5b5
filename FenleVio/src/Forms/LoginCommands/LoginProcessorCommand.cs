using System;
using System.Collections.Generic;
using BetfairAPI.ApiNg_Proxy;
using BetfairAPI.TaskBase;
using FenleVio.Controls;

namespace FenleVio.Forms.LoginCommands
{
    /// <summary>
    /// The subscription check run after every login, on the session just opened: the vendor
    /// client id, then the subscription history for this app key; an unactivated subscription
    /// in the history is a new token, which is activated. Without an activated, unexpired
    /// subscription the login ends at the payment page. A failed call throws, and the login
    /// window reports it as a login error.
    /// </summary>
    public class LoginProcessorCommand
    {
        /// <summary>
        /// An active subscription that ends within this many days gives the expiry warning.
        /// </summary>
        public const int ExpiryWarningDays = 7;

        public void execute(ILoginData data)
        {
            data.Terminate = false;
            data.ShowPaymentPage = false;
            data.ShowExpiryWarning = false;
            data.NewSubscriptionToken = null;

            var id = ApiNg.MakeCall<VendorClientIdResult>(new VendorClientIdRequest(true));
            if (id.Error != null || string.IsNullOrEmpty(id.Result))
                throw new Exception("The vendor client id could not be read. " + id.Error);
            string vendorClientId = id.Result;
            SportsGlobalTask<object>.VendorClientId = vendorClientId;

            List<SubscriptionHistory> history = History(vendorClientId, data.AppKey);
            SubscriptionHistory fresh = history.Find(s => s.SubscriptionStatus == SubscriptionStatus.UNACTIVATED && !string.IsNullOrEmpty(s.SubscriptionToken));
            if (fresh != null)
            {
                data.NewSubscriptionToken = fresh.SubscriptionToken;
                var activation = ApiNg.MakeCall<ActivateApplicationSubscriptionResult>(new ActivateApplicationSubscriptionRequest(true)
                {
                    Params = new ActivateApplicationSubscription { SubscriptionToken = fresh.SubscriptionToken }
                });
                // A refused token leaves the history as it was.
                if (activation.Error == null)
                    history = History(vendorClientId, data.AppKey);
            }
            data.SubscriptionHistoryList = history;

            // No expiry date means the subscription does not expire.
            DateTime now = DateTime.Now;
            SubscriptionHistory active = null;
            foreach (var s in history)
            {
                if (s.SubscriptionStatus == SubscriptionStatus.ACTIVATED && (s.ExpiryDateTime == null || s.ExpiryDateTime > now)
                    && (active == null || (active.ExpiryDateTime != null && (s.ExpiryDateTime == null || s.ExpiryDateTime > active.ExpiryDateTime))))
                    active = s;
            }
            if (active == null)
            {
                // The most recent token is the one the payment page is told was used.
                SubscriptionHistory last = null;
                foreach (var s in history)
                    if (last == null || (s.CreatedDateTime ?? DateTime.MinValue) > (last.CreatedDateTime ?? DateTime.MinValue))
                        last = s;
                SportsGlobalTask<object>.ClientToken = last == null ? null : last.SubscriptionToken;
                MainInfoPanel.ExpiryDate = last == null || last.ExpiryDateTime == null ? "" : last.ExpiryDateTime.Value.ToShortDateString();
                data.Terminate = true;
                data.ShowPaymentPage = true;
                return;
            }
            SportsGlobalTask<object>.ClientToken = active.SubscriptionToken;
            MainInfoPanel.ExpiryDate = active.ExpiryDateTime == null ? "" : active.ExpiryDateTime.Value.ToShortDateString();
            data.ShowExpiryWarning = active.ExpiryDateTime != null && active.ExpiryDateTime.Value <= now.AddDays(ExpiryWarningDays);
        }

        static List<SubscriptionHistory> History(string vendorClientId, string appKey)
        {
            var result = ApiNg.MakeCall<ApplicationSubscriptionHistoryResult>(new ApplicationSubscriptionHistoryRequest(true)
            {
                Params = new ApplicationSubscriptionHistory { VendorClientId = vendorClientId, ApplicationKey = appKey }
            });
            if (result.Error != null)
                throw new Exception("The subscription history could not be read. " + result.Error);
            return result.Result ?? new List<SubscriptionHistory>();
        }
    }
}
