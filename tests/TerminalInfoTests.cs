/*
 * Checks terminal-level calls. The terminal's identity, address and currency are read after one
 * information request. A TLV request is built by hand and sent as raw bytes, and the answer is
 * parsed back; malformed input and a too-small answer buffer are rejected. Display input and
 * output, version queries and standby are also checked. A development-log callback is registered
 * only around one display call, and its captured lines are checked afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EcrLibrary;
using Xunit;

namespace EcrLibrary.Tests
{
    public class TerminalInfoTests : TerminalTest
    {
        /// <summary>
        /// Static and never cleared, so the list gathers every log line sent while the callback is
        /// registered.
        /// </summary>
        static readonly List<string> log = new List<string>();
        static readonly Callbacks.HandleDevLog devLog = s => log.Add(s);

        [Fact]
        public void TheTerminalTellsItsInformation()
        {
            // One request fills all the fields; the reads that follow only return the stored
            // values.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readTerminalInformationData());
            Assert.Equal("10020034", Out<string>(EcrLib.readTerminalId));
            Assert.Equal("000000123456789", Out<string>(EcrLib.readMerchantId));
            string line1, line2, line3;
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readTerminalAddress(out line1, out line2, out line3));
            Assert.Equal(new[] { "Sklep Żółty Kot", "ul. Złota 12", "00-120 Łódź" }, new[] { line1, line2, line3 });
            Assert.Equal(985, Out<short>(EcrLib.readTerminalCurrencyCode));
            Assert.Equal("PLN", Read(EcrLib.readTerminalCurrencyLabel));
        }

        [Fact]
        public void ARawExchangeRunsTheRequestBytes()
        {
            var request = new TlvStorage();
            request.addTagStr(TlvTag.TAG_TRANSACTION_TYPE, ((int)ecr_transactionType.TRANS_TEST_CONNECTION).ToString());
            // The buffer is filled with 0xFF so that any bytes after the encoded request are not
            // zero. Only the first size bytes are passed to the exchange.
            byte[] buffer = Enumerable.Repeat((byte)0xFF, 64).ToArray();
            uint size, answerSize;
            request.readBuffer(buffer, out size);
            byte[] answer = new byte[1024];
            Assert.Equal(ecr_status.ECR_OK, EcrLib.cmdExchange(buffer, size, answer, out answerSize));
            var response = new TlvStorage();
            Assert.Equal(TlvStorage.TlvResult.TLV_RESULT_OK, response.setBuffer(answer, answerSize));
            var result = new StringBuilder(8);
            response.readTagStr(TlvTag.TAG_TRANSACTION_RETURN_CODE, result);
            Assert.Equal("0", result.ToString());

            // This is the amount tag announcing nine value bytes with none following; the exchange
            // must refuse it.
            Assert.NotEqual(ecr_status.ECR_OK, EcrLib.cmdExchange(new byte[] { 0x9F, 0x02, 0x09 }, 3, answer, out answerSize));
            // A valid request with a four-byte answer buffer fails because the reply does not fit.
            Assert.NotEqual(ecr_status.ECR_OK, EcrLib.cmdExchange(buffer, size, new byte[4], out answerSize));
        }

        [Fact]
        public void ScreenExtensionVersionsAndStandby()
        {
            var input = new StringBuilder(32);
            var type = ecr_GuiExtensionInputType.INPUT_TYPE_TEXT_NUMERIC;
            var masking = ecr_GuiExtensionInputMaskingMode.INPUT_MASKING_MODE_OVERT;
            var text = ecr_GuiExtensionDisplayedTextIndex.TEXT_INDEX_ENTER_CODE;
            // Six digits are accepted when the two bounds are 4 and 8, and refused when they are 8
            // and 10.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.guiExtensionGetInput(type, masking, text, 4, 8, 1000, "123456", input));
            Assert.Equal("123456", input.ToString());
            Assert.NotEqual(ecr_status.ECR_OK, EcrLib.guiExtensionGetInput(type, masking, text, 8, 10, 1000, "123456", input));
            // The log callback is registered just for the output call and removed in finally, so
            // later calls don't write into the shared list even if the assertion throws.
            Callbacks.cb_setHandleDevLog(devLog);
            try
            {
                Assert.Equal(ecr_status.ECR_OK, EcrLib.guiExtensionSetOutput(ecr_GuiExtensionDisplayedMessageIndex.MESSAGE_INDEX_INVALID_CODE,
                    ecr_GuiExtensionMessageType.MESSAGE_TYPE_REFUSE, 2000, ecr_GuiExtensionMessageMode.MESSAGE_MODE_SPECIFIED_TIME));
            }
            finally
            {
                Callbacks.cb_setHandleDevLog(null);
            }
            Assert.Contains(log, l => l.Contains("Nieprawidłowy kod"));

            var versions = new StringBuilder(128);
            Assert.Equal(ecr_status.ECR_OK, EcrLib.updaterExtensionGetApplicationsVersions(versions));
            Assert.Contains("PAYMENT", versions.ToString());
            Assert.Equal(ecr_status.ECR_OK, EcrLib.updaterExtensionGetOSVersion(versions));
            Assert.Contains("OS", versions.ToString());
            // A builder capped at four characters cannot hold the OS version, so the call fails
            // rather than cutting the text short.
            Assert.NotEqual(ecr_status.ECR_OK, EcrLib.updaterExtensionGetOSVersion(new StringBuilder(4, 4)));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setStandby("30"));
            // Standby accepts a numeric string and refuses non-numeric text.
            Assert.NotEqual(ecr_status.ECR_OK, EcrLib.setStandby("x"));
        }
    }
}
