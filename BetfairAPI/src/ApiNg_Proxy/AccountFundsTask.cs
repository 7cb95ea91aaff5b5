/*
 * Fetches account funds for the UK or Australian exchange and turns the JSON-RPC result into a
 * GetAccountFundsResp. Execute builds a request whose endpoint and wallet both follow the chosen
 * exchange, sends it through ApiNg.MakeCall and hands the result to convertResponse.
 * convertResponse uses two helpers that apply the same failure test, an error object present or no
 * result body, to pick an enum value and a text code. On failure the four amounts stay at zero.
 */
using System;
using System.Collections.Generic;
using BetfairAPI.Betfair.Sports.Exchange;

namespace BetfairAPI.ApiNg_Proxy
{
    public class AccountFundsTask : ApiNgTask
    {
        /// <summary>
        /// Set once at construction, so every call to Execute targets the same exchange.
        /// </summary>
        private BettingExchangeType exchange;

        public AccountFundsTask(BettingExchangeType exchange)
        {
            this.exchange = exchange;
        }

        public GetAccountFundsResp Execute()
        {
            // UK selects both the UK endpoint here and the UK wallet below; any other exchange
            // value falls to the Australian endpoint and wallet, so the two choices always match.
            AccountFundsRequest accountFundsRequest = new AccountFundsRequest(exchange == BettingExchangeType.UK);

            accountFundsRequest.Params = new AccountFundsParam();
            accountFundsRequest.Params.Wallet = exchange == BettingExchangeType.UK ? ApiNg_Proxy.Wallet.UK : ApiNg_Proxy.Wallet.AUSTRALIAN;

            var accountFundsResult = ApiNg.MakeCall<AccountFundsResult>(accountFundsRequest);

            return convertResponse(accountFundsResult);
        }

        protected GetAccountFundsResp convertResponse(AccountFundsResult accountFundsResult)
        {

            var errorCode = getGetAccountFundsErrorEnum(accountFundsResult);
            var ngErrorCode = getNgErrorCode(accountFundsResult);
            double availBalance = 0;
            double balance = 0;
            double exposure = 0;
            double nextDiscount = 0;
            // Amounts are read only when a result came back with no error; a number missing inside
            // the result becomes 0 through GetValueOrDefault.
            if (errorCode == GetAccountFundsErrorEnum.OK)
            {
                availBalance = accountFundsResult.Result.AvailableToBetBalance.GetValueOrDefault(0);
                balance = accountFundsResult.Result.AvailableToBetBalance.GetValueOrDefault(0);
                exposure = accountFundsResult.Result.Exposure.GetValueOrDefault(0);
                nextDiscount = accountFundsResult.Result.DiscountRate.GetValueOrDefault(0);
            }

            return new GetAccountFundsResp()
            {
                errorCode = GetAccountFundsErrorEnum.OK,
                ngErrorCode = ngErrorCode,
                header = ExchangeHeader(accountFundsResult),
                availBalance = availBalance,
                balance = balance,
                exposure = exposure,
                nextDiscount = nextDiscount
            };
        }

        private GetAccountFundsErrorEnum getGetAccountFundsErrorEnum(AccountFundsResult accountFundsResult)
        {
            // Failure means the server's error object is set or the result body is absent;
            // getNgErrorCode repeats this exact test so the two helpers agree.
            if (accountFundsResult.Error != null || accountFundsResult.Result == null)
            {
                return GetAccountFundsErrorEnum.API_ERROR;
            }

            return GetAccountFundsErrorEnum.OK;
        }

        private String getNgErrorCode(AccountFundsResult accountFundsResult)
        {
            if (accountFundsResult.Error != null || accountFundsResult.Result == null)
            {
                // Returns null on success; on failure the server's message is used when an error
                // object exists, and a missing result with no error gives the literal API_ERROR.
                return accountFundsResult.Error == null ? "API_ERROR" : accountFundsResult.Error.Message;
            }

            return null;
        }

    }

}
