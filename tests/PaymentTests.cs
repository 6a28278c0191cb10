/*
 * Checks transactions from link setup to results. ConnectionTests accepts link settings, refuses
 * empty or zero ones, and expects a sale after closeConnection to fail with RESULT_NO_CONNECTION.
 * PaymentTests, built on TerminalTest, runs sales, refunds, pre-authorizations, completions and
 * reversals and reads back both what was set and what the terminal added. It also checks how later
 * transactions refer to earlier ones by number. Here an ECR_OK from Run can still come with
 * RESULT_TRANS_REFUSED, so refusals are read from the result afterwards.
 */
using System;
using System.Linq;
using System.Text;
using EcrLibrary;
using Xunit;
using static EcrLibrary.ecr_transactionType;

namespace EcrLibrary.Tests
{
    public class ConnectionTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test in this class runs between its
        /// own initialize and the cleanup in Dispose.
        /// </summary>
        public ConnectionTests()
        {
            Assert.Equal(ecr_status.ECR_OK, EcrLib.initialize());
        }

        public void Dispose()
        {
            EcrLib.cleanup();
        }

        [Fact]
        public void LinksAreTakenAndASaleWithoutOneFails()
        {
            EcrLib.setProtocol(ecr_communicationProtocol.PROTOCOL_ESERVICE);
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setTcpIpLink("127.0.0.1", 3000, 1000));
            // A TCP/IP link and a serial link are both accepted in the same session.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setSerialLink("/dev/ttyS0", comm_SerialDataMode.SERIAL_COM_8N1, comm_SerialBaudrate.SERIAL_COM_BR_115200, 1000));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setCashRegisterId(Encoding.ASCII.GetBytes("KASA01")));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setTerminalIndex(1));
            // After closeConnection the sale cannot run: startTransaction gives ECR_FAIL, yet
            // readTransactionResult still succeeds and reports RESULT_NO_CONNECTION.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.closeConnection());
            EcrLib.setTransactionType(TRANS_SALE);
            EcrLib.setTransactionAmount("100");
            Assert.Equal(ecr_status.ECR_FAIL, EcrLib.startTransaction());
            ecr_transactionResult result;
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readTransactionResult(out result));
            Assert.Equal(ecr_transactionResult.RESULT_NO_CONNECTION, result);
        }

        [Fact]
        public void AnEmptyAddressPortZeroOrAnEmptySerialPortAreRefused()
        {
            // Each call is refused with ECR_ARGUMENT_INVALID: an empty host, a 0 as the second
            // argument, or an empty serial device name.
            Assert.Equal(ecr_status.ECR_ARGUMENT_INVALID, EcrLib.setTcpIpLink("", 3000, 1000));
            Assert.Equal(ecr_status.ECR_ARGUMENT_INVALID, EcrLib.setTcpIpLink("127.0.0.1", 0, 1000));
            Assert.Equal(ecr_status.ECR_ARGUMENT_INVALID, EcrLib.setSerialLink("", comm_SerialDataMode.SERIAL_COM_8N1, comm_SerialBaudrate.SERIAL_COM_BR_9600, 1000));
        }
    }

    public class PaymentTests : TerminalTest
    {
        [Fact]
        public void ASaleReadsBackWhatWasSetAndWhatTheTerminalMade()
        {
            // These values are set before Accepted runs the sale, and the reads below expect each
            // one back, along with the fields the terminal adds.
            EcrLib.setTransactionTitle("Zamówienie 12");
            EcrLib.setTransactionCurrency("PLN");
            EcrLib.setTransactionVariableSymbol("2024001");
            EcrLib.setTransactionSpecificSymbol("777");
            EcrLib.setAdditionalPrintoutData("Dziękujemy");
            EcrLib.setTransactionId(4711);
            // The length argument matches the byte count: 3 for "150" and 4 for "5411".
            EcrLib.setTag(TlvTag.TAG_AMOUNT_OF_TIP, Encoding.ASCII.GetBytes("150"), 3);
            EcrLib.setTag(TlvTag.TAG_MUTLIMCC_DATA, Encoding.ASCII.GetBytes("5411"), 4);
            // Accepted returns the transaction number, which is used below to check that the next
            // sale's number is one higher.
            string number = Accepted(TRANS_SALE, "1250");
            string date = Read(EcrLib.readTransactionDate);

            Assert.Equal(TRANS_SALE, Out<ecr_transactionType>(EcrLib.readTransactionType));
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), date);
            Assert.Matches(@"^\d\d:\d\d:\d\d$", Read(EcrLib.readTransactionTime));
            Assert.Equal("1250", Read(EcrLib.readTransactionAmount));
            Assert.Equal("150", Read(EcrLib.readTransactionAmountOfTip));
            Assert.Equal("5411", Read(EcrLib.readTransactionMultiMCCData));
            Assert.Equal("2024001", Read(EcrLib.readTransactionVariableSymbol));
            Assert.Equal("777", Read(EcrLib.readTransactionSpecificSymbol));
            Assert.Equal("Dziękujemy", Read(EcrLib.readAdditionalPrintoutData));
            Assert.Equal("PLN", Read(EcrLib.readTransactionCurrencyLabel));
            // "2" and 985 are the ISO 4217 minor-unit count and numeric code for PLN.
            Assert.Equal("2", Read(EcrLib.readCurrencyExponent));
            Assert.Equal(985, Out<Int16>(EcrLib.readTransactionCurrencyCode));
            Assert.Equal("VISA", Read(EcrLib.readTransactionCardsetName));
            Assert.Equal("A0000000031010", Read(EcrLib.readTransactionAid));
            Assert.Matches("^[0-9A-F]{16}$", Read(EcrLib.readTransactionCryptogram));
            Assert.Equal("1", Read(EcrLib.readTransactionCounter));
            Assert.Equal("0000000000", Read(EcrLib.readTransactionTvr));
            Assert.Equal("E800", Read(EcrLib.readTransactionTsi));
            // The expected value is 98750, which is 100000 less this sale's 1250.
            Assert.Equal((100000 - 1250).ToString(), Read(EcrLib.readAosa));
            Assert.Equal(CardReaderType.READER_ICC, Out<CardReaderType>(EcrLib.readUsedCardReaderType));
            Assert.Equal(AuthorizationType.AUTH_ONLINE, Out<AuthorizationType>(EcrLib.readAuthorizationType));
            Assert.Equal(AuthorizationMethod.AUTH_METHOD_PIN, Out<AuthorizationMethod>(EcrLib.readAuthorizationMethod));
            Assert.Equal(EmvCryptogramType.CRYPT_TC, Out<EmvCryptogramType>(EcrLib.readEmvCryptogramType));
            Assert.False(Out<bool>(EcrLib.readIfTerminalMadePrinout));
            Assert.Equal((uint)ecr_status.ECR_OK, Out<uint>(EcrLib.getLastReturnCode));
            // No cashback was set, so that field is missing rather than empty.
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readTransactionCashback(new StringBuilder(16)));
            Assert.Equal("Zamówienie 12", Tag(TlvTag.TAG_TRANSACTION_TITLE));
            string firstAuthCode = Tag(TlvTag.TAG_AUTHORIZATION_CODE);
            string firstCryptogram = Read(EcrLib.readTransactionCryptogram);

            // The second sale gets the next number and a new authorization code and cryptogram.
            // The variable symbol, which was set only for the first sale, is now missing.
            string next = Accepted(TRANS_SALE, "700");
            Assert.Equal(int.Parse(number) + 1, int.Parse(next));
            Assert.NotEqual(firstAuthCode, Tag(TlvTag.TAG_AUTHORIZATION_CODE));
            Assert.NotEqual(firstCryptogram, Read(EcrLib.readTransactionCryptogram));
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readTransactionVariableSymbol(new StringBuilder(16)));

            // getLastTransactionData loads the latest transaction again, so the readers report the
            // 700 sale.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.getLastTransactionData());
            Assert.Equal("700", Read(EcrLib.readTransactionAmount));
        }

        [Fact]
        public void BadAmountsAndMissingDataAreRefused()
        {
            // Once the comma amount is refused, both startTransaction and Run(TRANS_SALE) report
            // ECR_DATA_MISSING.
            Assert.Equal(ecr_status.ECR_ARGUMENT_INVALID, EcrLib.setTransactionAmount("12,50"));
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.startTransaction());
            Assert.Equal(ecr_status.ECR_DATA_MISSING, Run(TRANS_SALE));
            // No transaction has been accepted in this test, so there is no last transaction to
            // load.
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.getLastTransactionData());
            // These numbers match no sale or pre-authorization run in this test. Run still gives
            // ECR_OK, and the refusal shows only in Result().
            EcrLib.setNumberOfTransactionToReverse("99");
            Assert.Equal(ecr_status.ECR_OK, Run(TRANS_REVERSAL));
            Assert.Equal(ecr_transactionResult.RESULT_TRANS_REFUSED, Result());
            EcrLib.setNumberOfTransactionToComplete("1");
            Assert.Equal(ecr_status.ECR_OK, Run(TRANS_COMPLETION, "100"));
            Assert.Equal(ecr_transactionResult.RESULT_TRANS_REFUSED, Result());
        }

        [Fact]
        public void RefundCompletionAndReversalReferToEarlierTransactions()
        {
            string sale = Accepted(TRANS_SALE, "1250");
            Accepted(TRANS_REFUND, "300");
            string preauth = Accepted(TRANS_PREAUTH, "5000");
            // The completion refers to the pre-authorization by its number and by the
            // authorization code read right after the pre-authorization ran.
            EcrLib.setNumberOfTransactionToComplete(preauth);
            EcrLib.setRelatedAuthorizationCode(Tag(TlvTag.TAG_AUTHORIZATION_CODE));
            Accepted(TRANS_COMPLETION, "4800");
            // The completion reports PREAUTH as its original type, and a second completion of the
            // same pre-authorization is refused.
            Assert.Equal(TRANS_PREAUTH, Out<ecr_transactionType>(EcrLib.readOriginalTransactionType));
            EcrLib.setNumberOfTransactionToComplete(preauth);
            Assert.Equal(ecr_status.ECR_OK, Run(TRANS_COMPLETION, "100"));
            Assert.Equal(ecr_transactionResult.RESULT_TRANS_REFUSED, Result());

            EcrLib.setNumberOfTransactionToReverse(sale);
            // A reversal is given no amount. The terminal reports the original sale's 1250, a
            // manual reversal and SALE as the original type. Reversing the same sale again is
            // refused.
            Accepted(TRANS_REVERSAL);
            Assert.True(Out<bool>(EcrLib.readIfTransactionWasReversal));
            Assert.True(Out<bool>(EcrLib.readIfReversalWasManual));
            Assert.Equal(TRANS_SALE, Out<ecr_transactionType>(EcrLib.readOriginalTransactionType));
            Assert.Equal("1250", Read(EcrLib.readTransactionAmount));
            EcrLib.setNumberOfTransactionToReverse(sale);
            Assert.Equal(ecr_status.ECR_OK, Run(TRANS_REVERSAL));
            Assert.Equal(ecr_transactionResult.RESULT_TRANS_REFUSED, Result());
        }

        [Fact]
        public void RawTagsGoToTheTerminalAndComeBack()
        {
            byte[] value = { 0x01, 0x02, 0x03 };
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setTag(TlvTag.TAG_CASHIER_IDENTIFIER, value, 3));
            // setTagToEmpty sends the tag with no value, so it reads back as ECR_OK with len 0.
            // TAG_EV_STAN, which was never set, reads as ECR_DATA_MISSING.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setTagToEmpty(TlvTag.TAG_EV_OPERATOR_ID));
            Accepted(TRANS_SALE, "1250");
            byte[] buffer = new byte[16];
            uint len;
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readTag(TlvTag.TAG_CASHIER_IDENTIFIER, buffer, out len));
            Assert.Equal(value, buffer.Take((int)len).ToArray());
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readTag(TlvTag.TAG_EV_OPERATOR_ID, buffer, out len));
            Assert.Equal(0u, len);
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readTag(TlvTag.TAG_EV_STAN, buffer, out len));

            byte[] all = new byte[4096];
            // readResultTags returns the whole result as TLV, which TlvStorage parses so single
            // tags such as TAG_AMOUNT can be read.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readResultTags(all, out len));
            var store = new TlvStorage();
            Assert.Equal(TlvStorage.TlvResult.TLV_RESULT_OK, store.setBuffer(all, len));
            var amount = new StringBuilder(16);
            Assert.Equal(TlvStorage.TlvResult.TLV_RESULT_OK, store.readTagStr(TlvTag.TAG_AMOUNT, amount));
            Assert.Equal("1250", amount.ToString());
        }
    }
}
