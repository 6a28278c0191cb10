using System.Collections.Generic;
using System.Linq;
using System.Text;
using EcrLibrary;
using Xunit;
using static EcrLibrary.ecr_transactionType;

namespace EcrLibrary.Tests
{
    /// <summary>
    /// The handlers live in static fields, so the garbage collector keeps them while the native
    /// side holds their pointers; Dispose unregisters them.
    /// </summary>
    public class CallbackTests : TerminalTest
    {
        static readonly List<string> calls = new List<string>();
        static bool cardAnswer, copyAnswer, filterDigitsOnly;
        static uint appChoice, currencyChoice;
        static string cashbackAnswer, amountAnswer, authAnswer, mileageAnswer;

        static readonly Callbacks.HandleDevLog devLog = s => calls.Add("dev:" + s);
        static readonly Callbacks.HandleCommLog commLog = s => calls.Add("comm:" + s);
        static readonly Callbacks.HandleBusLog busLog = s => calls.Add("bus:" + s);
        static readonly Callbacks.HandleStatusChange statusChange = s => calls.Add("status:" + s);
        /// <summary>
        /// Answering false makes the sale stop with ECR_CANCEL, and it can then be continued or
        /// cancelled.
        /// </summary>
        static readonly Callbacks.WaitForCard waitForCard = s => { calls.Add("card:" + s); return cardAnswer; };
        /// <summary>
        /// choice is an index into choices: appChoice 1 picks the second application offered.
        /// </summary>
        static readonly Callbacks.SelectionRequest selection = (string[] choices, uint n, out uint choice, string text) =>
        {
            calls.Add("select:" + string.Join("|", choices) + "|" + text);
            choice = appChoice;
            return true;
        };
        static readonly Callbacks.WaitForPin waitForPin = s => { calls.Add("pin:" + s); return true; };
        static readonly Callbacks.SignatureRequest signature = s => { calls.Add("signature:" + s); return true; };
        static readonly Callbacks.ShowYesNoScreen yesNo = s => { calls.Add("yesno:" + s); return true; };
        static readonly Callbacks.ShowOkScreen ok = s => calls.Add("ok:" + s);
        static readonly Callbacks.ShowPromptScreen prompt = s => calls.Add("prompt:" + s);
        static readonly Callbacks.WaitForCardRemoval removal = s => calls.Add("removal:" + s);
        static readonly Callbacks.CopyRequest copy = s => { calls.Add("copy:" + s); return copyAnswer; };
        static readonly Callbacks.CurrencyRequest currency = (string[] choices, uint n, out uint choice) =>
        {
            calls.Add("currency:" + string.Join("|", choices));
            choice = currencyChoice;
            return true;
        };
        /// <summary>
        /// The cashback prompt reports maxLen 6, so a seven-digit answer is refused.
        /// </summary>
        static readonly Callbacks.GetCashbackAmount cashback = (string s, ref Callbacks.UserProvidedData data) =>
        {
            calls.Add("cashback:" + data.maxLen);
            data.userData = cashbackAnswer;
        };
        static readonly Callbacks.GetAmount amount = (string s, ref Callbacks.UserProvidedData data) =>
        {
            calls.Add("amount:" + s);
            data.userData = amountAnswer;
        };
        static readonly Callbacks.GetAuthorizationCode authCode = (string s, ref Callbacks.UserProvidedData data) =>
        {
            calls.Add("auth:" + s);
            data.userData = authAnswer;
        };
        static readonly Callbacks.GetUserData userData = (string s, ref Callbacks.UserProvidedData data, Callbacks.cb_isCharacterAllowed isAllowed) =>
        {
            calls.Add("user:" + s);
            // This records whether the filter accepts digits but rejects letters and spaces, as
            // the mileage prompt requires.
            filterDigitsOnly = isAllowed('5') && !isAllowed('a') && !isAllowed(' ');
            data.userData = mileageAnswer;
        };

        /// <summary>
        /// REQUESTS_HANDLE_ALL sends every cashier request to the handlers below.
        /// </summary>
        public CallbackTests() : base(ecr_HandlingTerminalRequestsMode.REQUESTS_HANDLE_ALL)
        {
            // The answer fields are static and shared by every test, so each test starts from
            // these defaults.
            calls.Clear();
            cardAnswer = true;
            copyAnswer = false;
            appChoice = 0;
            currencyChoice = 0;
            Register(true);
        }

        public override void Dispose()
        {
            // Every handler is registered with null here, so no later test gets calls from these
            // delegates.
            Register(false);
            base.Dispose();
        }

        static void Register(bool on)
        {
            Callbacks.cb_setHandleDevLog(on ? devLog : null);
            Callbacks.cb_setHandleCommLog(on ? commLog : null);
            Callbacks.cb_setHandleBusLog(on ? busLog : null);
            Callbacks.cb_setHandleStatusChange(on ? statusChange : null);
            Callbacks.cb_setWaitForCard(on ? waitForCard : null);
            Callbacks.cb_setSelectionRequest(on ? selection : null);
            Callbacks.cb_setWaitForPin(on ? waitForPin : null);
            Callbacks.cb_setSignatureRequest(on ? signature : null);
            Callbacks.cb_setShowYesNoScreen(on ? yesNo : null);
            Callbacks.cb_setShowOkScreen(on ? ok : null);
            Callbacks.cb_setShowPromptScreen(on ? prompt : null);
            Callbacks.cb_setWaitForCardRemoval(on ? removal : null);
            Callbacks.cb_setCopyRequest(on ? copy : null);
            Callbacks.cb_setCurrencyRequest(on ? currency : null);
            Callbacks.cb_setGetCashbackAmount(on ? cashback : null);
            Callbacks.cb_setGetAmount(on ? amount : null);
            Callbacks.cb_setGetAuthorizationCode(on ? authCode : null);
            Callbacks.cb_setGetUserData(on ? userData : null);
        }

        static bool Called(string kind)
        {
            return calls.Any(c => c.StartsWith(kind + ":"));
        }

        [Fact]
        public void ASaleAsksTheCashierThroughEveryHandler()
        {
            // The second application asks for a signature instead of a PIN. Answering the copy
            // request with true makes the terminal print the copy itself.
            appChoice = 1;
            copyAnswer = true;
            Accepted(TRANS_SALE, "1250");
            foreach (string kind in new[] { "dev", "comm", "bus", "status", "card", "select", "signature", "yesno", "ok", "prompt", "removal", "copy" })
                Assert.True(Called(kind), kind);
            Assert.False(Called("pin"));
            Assert.Contains("card:Proszę włożyć lub zbliżyć kartę", calls);
            Assert.Contains("select:VISA CREDIT|MASTERCARD DEBIT|Wybierz aplikację", calls);
            Assert.Contains("yesno:Potwierdź kwotę: 12.50 PLN", calls);
            Assert.Contains("removal:Proszę wyjąć kartę", calls);
            Assert.Contains("status:" + ecr_terminalStatus.STATUS_WAITING_FOR_SINGATURE, calls);
            Assert.Contains(calls, c => c.StartsWith("comm:request 9C0130"));
            Assert.Equal("A0000000041010", Read(EcrLib.readTransactionAid));
            Assert.Equal("MASTERCARD", Read(EcrLib.readTransactionCardsetName));
            Assert.True(Out<bool>(EcrLib.readIfTerminalMadePrinout));

            calls.Clear();
            // The first application asks for a PIN, not a signature. Refusing the copy means the
            // terminal prints nothing.
            appChoice = 0;
            copyAnswer = false;
            Accepted(TRANS_SALE, "700");
            Assert.Contains("pin:Wprowadź PIN i zatwierdź", calls);
            Assert.False(Called("signature"));
            Assert.False(Out<bool>(EcrLib.readIfTerminalMadePrinout));

            // With no selection handler the sale still completes, on the first application.
            Callbacks.cb_setSelectionRequest(null);
            Accepted(TRANS_SALE, "700");
            Assert.Equal("VISA", Read(EcrLib.readTransactionCardsetName));
        }

        [Fact]
        public void DataTheRequestLacksIsAskedFor()
        {
            cashbackAnswer = "2000";
            Accepted(TRANS_CASHBACK, "1250");
            Assert.Equal("2000", Read(EcrLib.readTransactionCashback));
            Assert.Contains("cashback:6", calls);

            amountAnswer = "990";
            Accepted(TRANS_SALE);
            Assert.Equal("990", Read(EcrLib.readTransactionAmount));

            string preauth = Accepted(TRANS_PREAUTH, "5000");
            // The completion prompt is answered with the preauth's own authorization code, read
            // right after the preauth.
            authAnswer = Tag(TlvTag.TAG_AUTHORIZATION_CODE);
            EcrLib.setNumberOfTransactionToComplete(preauth);
            Accepted(TRANS_COMPLETION, "5000");
            Assert.True(Called("auth"));

            EcrLib.setTransactionCurrency("EUR");
            Accepted(TRANS_SALE, "1000");
            Assert.Contains("currency:EUR|PLN", calls);
            Assert.Equal("EUR", Read(EcrLib.readTransactionCurrencyLabel));
            // The currency is set again because it applies to one sale only.
            EcrLib.setTransactionCurrency("EUR");
            // Picking the second offered currency, PLN, leaves the sale with no exchange rate.
            currencyChoice = 1;
            Accepted(TRANS_SALE, "1000");
            Assert.Equal("PLN", Read(EcrLib.readTransactionCurrencyLabel));
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readTransactionExchangeRate(new StringBuilder(32)));

            byte[] item = PaymentDataTests.SaleItem("1", "10", "1250", "1");
            // Fleet product data makes the terminal ask for mileage through GetUserData.
            EcrLib.addFleetCardProductData(item, (uint)item.Length);
            mileageAnswer = "123456";
            Accepted(TRANS_SALE, "1250");
            Assert.True(filterDigitsOnly);
            byte[] mileage = new byte[16];
            uint len;
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readFleetCardData(TlvTag.TAG_FLEET_CARD_TAG_MILEAGE, mileage, out len));
            Assert.Equal("123456", Encoding.ASCII.GetString(mileage, 0, (int)len));
        }

        [Fact]
        public void AnswersOutsideTheBoundsOrTheFilterAreRefused()
        {
            // Seven digits exceed maxLen 6. startTransaction still returns ECR_OK, and the refusal
            // shows only in the result.
            cashbackAnswer = "1234567";
            Assert.Equal(ecr_status.ECR_OK, Run(TRANS_CASHBACK, "1250"));
            Assert.Equal(ecr_transactionResult.RESULT_TRANS_REFUSED, Result());

            byte[] item = PaymentDataTests.SaleItem("1", "10", "1250", "1");
            EcrLib.addFleetCardProductData(item, (uint)item.Length);
            // The letter fails the digits-only filter.
            mileageAnswer = "12a";
            Assert.Equal(ecr_status.ECR_OK, Run(TRANS_SALE, "1250"));
            Assert.Equal(ecr_transactionResult.RESULT_TRANS_REFUSED, Result());

            string preauth = Accepted(TRANS_PREAUTH, "5000");
            // The code does not match the preauth's code, so the completion is refused.
            authAnswer = "000000x";
            EcrLib.setNumberOfTransactionToComplete(preauth);
            Assert.Equal(ecr_status.ECR_OK, Run(TRANS_COMPLETION, "5000"));
            Assert.Equal(ecr_transactionResult.RESULT_TRANS_REFUSED, Result());
        }

        [Fact]
        public void AnInterruptedSaleIsContinuedOrCancelled()
        {
            // Cancel and continue fail while no sale is waiting.
            Assert.NotEqual(ecr_status.ECR_OK, EcrLib.cancelTransaction());
            Assert.NotEqual(ecr_status.ECR_OK, EcrLib.continueTransaction());
            cardAnswer = false;
            Assert.Equal(ecr_status.ECR_CANCEL, Run(TRANS_SALE, "1250"));
            Assert.Equal(ecr_transactionResult.RESULT_TRANS_INTERRUPTED_BY_USER, Result());
            // The status change is reported once; the second wait times out.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.waitForStatusChange());
            Assert.Equal(ecr_terminalStatus.STATUS_WAITING_FOR_USER_ACTION, Out<ecr_terminalStatus>(EcrLib.readTerminalStatus));
            Assert.Equal(ecr_status.ECR_TIMEOUT, EcrLib.waitForStatusChange());
            cardAnswer = true;
            // Continuing completes the interrupted sale with its original amount of 1250.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.continueTransaction());
            Assert.Equal(ecr_status.ECR_OK, EcrLib.getTerminalStatus());
            Assert.Equal(ecr_terminalStatus.STATUS_READY_FOR_NEW_TRAN, Out<ecr_terminalStatus>(EcrLib.readTerminalStatus));
            Assert.Equal(ecr_transactionResult.RESULT_TRANS_ACCEPTED, Result());
            Assert.Equal("1250", Read(EcrLib.readTransactionAmount));

            cardAnswer = false;
            Assert.Equal(ecr_status.ECR_CANCEL, Run(TRANS_SALE, "700"));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.cancelTransaction());
            // A cancelled sale can no longer be continued.
            Assert.NotEqual(ecr_status.ECR_OK, EcrLib.continueTransaction());
            cardAnswer = true;
            // the cancelled sale was not booked: the next number after the first sale is 2
            Assert.Equal("2", Accepted(TRANS_SALE, "300"));
        }

        [Fact]
        public void WithRequestsHandledByNoneOnlyLogsAndStatusChangesAreCalled()
        {
            // This overrides the constructor's REQUESTS_HANDLE_ALL for this test only. The
            // cashback comes from the tag, so nothing has to be asked.
            EcrLib.setHandleTerminalRequests(ecr_HandlingTerminalRequestsMode.REQUESTS_HANDLE_NONE);
            EcrLib.setTransactionCurrency("EUR");
            EcrLib.setTag(TlvTag.TAG_CASHBACK_AMOUNT, Encoding.ASCII.GetBytes("500"), 3);
            Accepted(TRANS_CASHBACK, "1250");
            Assert.Equal("500", Read(EcrLib.readTransactionCashback));
            Assert.True(calls.All(c => c.StartsWith("dev:") || c.StartsWith("comm:") || c.StartsWith("bus:") || c.StartsWith("status:")));
            Assert.True(Called("dev") && Called("comm") && Called("bus") && Called("status"));
        }
    }
}
