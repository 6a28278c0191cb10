/*
 * Checks the payment data a sale can carry beyond its type and amount: a BLIK code, token and
 * reference number generation, a foreign currency with its conversion texts, copy languages, fleet
 * card products and MSP data. Each test sets its inputs, runs a sale through Accepted, and reads
 * the answer back with EcrLib readers, often through the Read, Tag and Out helpers inherited from
 * TerminalTest. Two of the tests run a later sale without the inputs and expect the data to be
 * missing, so those settings apply to one transaction only.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using EcrLibrary;
using Xunit;
using static EcrLibrary.ecr_transactionType;

namespace EcrLibrary.Tests
{
    public class PaymentDataTests : TerminalTest
    {
        [Fact]
        public void ACodePaymentKeepsItsCode()
        {
            // A code payment comes back with the entered code in TAG_BLIK_ENTERED_CODE and "BLIK"
            // as the cardset name.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setTransactionBlikCode("777123"));
            Accepted(TRANS_SALE, "1250");
            Assert.Equal("777123", Tag(TlvTag.TAG_BLIK_ENTERED_CODE));
            Assert.Equal("BLIK", Read(EcrLib.readTransactionCardsetName));
        }

        [Fact]
        public void TokenAndReferenceNumberAreMadeWhenEnabled()
        {
            // Both flags are set again before the second sale. The test expects the same card
            // token on both sales but a new reference number each time.
            EcrLib.setTransactionTokenGenerationEnabled();
            EcrLib.setTransactionReferenceNumberGenerationEnabled();
            Accepted(TRANS_SALE, "1250");
            string token = Read(EcrLib.readCardToken), reference = Read(EcrLib.readReferenceNumber);
            EcrLib.setTransactionTokenGenerationEnabled();
            EcrLib.setTransactionReferenceNumberGenerationEnabled();
            Accepted(TRANS_SALE, "700");
            Assert.Equal(token, Read(EcrLib.readCardToken));
            Assert.NotEqual(reference, Read(EcrLib.readReferenceNumber));
            // The third sale runs without the flags, so both readers report ECR_DATA_MISSING and
            // the settings do not carry over.
            Accepted(TRANS_SALE, "700");
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readCardToken(new StringBuilder(64)));
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readReferenceNumber(new StringBuilder(64)));
        }

        [Fact]
        public void AForeignCurrencyIsConvertedByTheTerminalsRate()
        {
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setTransactionCurrency("EUR"));
            Accepted(TRANS_SALE, "1000");
            decimal rate = decimal.Parse(Read(EcrLib.readTransactionExchangeRate), CultureInfo.InvariantCulture);
            decimal markup = decimal.Parse(Read(EcrLib.readTransactionMarkup), CultureInfo.InvariantCulture);
            long inPln = long.Parse(Read(EcrLib.readTransactionAmountInTerminalCurrency));
            // The terminal amount must equal amount × rate × (1 + markup/100), rounded by
            // decimal.Round to whole minor units with midpoints going to even. For example, with a
            // rate of 4.3000 and a markup of 3.00, 1000 × 4.3 × 1.03 = 4429, and DccText1 must
            // read "10.00 EUR = 44.29 PLN".
            Assert.Equal(decimal.Round(1000 * rate * (1 + markup / 100)), inPln);
            Assert.Equal("EUR", Read(EcrLib.readTransactionCurrencyLabel));
            // Rate and markup are compared as text with four and two decimals in invariant
            // culture, the form MarkupInfo uses, such as "1 EUR = 4.3000 PLN + 3.00%".
            string rateText = rate.ToString("0.0000", CultureInfo.InvariantCulture);
            string markupText = markup.ToString("0.00", CultureInfo.InvariantCulture);
            Assert.Contains(markupText, Read(EcrLib.readTransactionMarkupText));
            Assert.Equal("1 EUR = " + rateText + " PLN + " + markupText + "%", Read(EcrLib.readTransactionMarkupInfo));
            Assert.Contains(rateText, Read(EcrLib.readTransactionDccRatesInfo));
            Assert.Equal("10.00 EUR = " + (inPln / 100m).ToString("0.00", CultureInfo.InvariantCulture) + " PLN", Read(EcrLib.readTransactionDccText1));
            Assert.Contains(rateText, Read(EcrLib.readTransactionDccText2));

            // This sale has no currency set, so every conversion field is expected to be missing.
            // One 256-character buffer serves all four reads.
            Accepted(TRANS_SALE, "1000");
            var missing = new StringBuilder(256);
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readTransactionAmountInTerminalCurrency(missing));
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readTransactionExchangeRate(missing));
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readTransactionMarkup(missing));
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readTransactionDccText1(missing));
            // A currency code the library does not know is refused with ECR_ARGUMENT_INVALID.
            Assert.Equal(ecr_status.ECR_ARGUMENT_INVALID, EcrLib.setTransactionCurrency("XYZ"));
        }

        [Fact]
        public void LanguagesComeBackAsTheCopyLanguages()
        {
            // With supported languages sent, the cashier language comes back as the merchant copy
            // language and the cardholder language as the client copy language. A multilanguage
            // printout is required only when the two differ, as the later pl/pl sale shows.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setSendSupportedLanguagesEnabled());
            EcrLib.setCashierLanguage("pl");
            EcrLib.setCardholderLanguage("en");
            Accepted(TRANS_SALE, "1250");
            Assert.Equal("pl", Read(EcrLib.readMerchantCopyLanguage));
            Assert.Equal("en", Read(EcrLib.readClientCopyLanguage));
            Assert.True(Out<bool>(EcrLib.readIfMultilanguagePrintoutIsRequired));
            EcrLib.setCashierLanguage("pl");
            EcrLib.setCardholderLanguage("pl");
            Accepted(TRANS_SALE, "1250");
            Assert.False(Out<bool>(EcrLib.readIfMultilanguagePrintoutIsRequired));
        }

        /// <summary>
        /// Builds one fleet sale item as serialized TLV and returns only the len bytes that
        /// readBuffer wrote into the 256-byte buffer, so the library receives the exact length.
        /// </summary>
        internal static byte[] SaleItem(string id, string productCode, string amount, string quantity)
        {
            var item = new TlvStorage();
            item.addTagStr(TlvTag.TAG_FLEET_CARD_TAG_ITEM_ID, id);
            item.addTagStr(TlvTag.TAG_FLEET_CARD_TAG_PRODUCT_CODE, productCode);
            item.addTagStr(TlvTag.TAG_FLEET_CARD_TAG_AMOUNT, amount);
            item.addTagStr(TlvTag.TAG_FLEET_CARD_TAG_QUANTITY, quantity);
            byte[] buffer = new byte[256];
            uint len;
            Assert.Equal(TlvStorage.TlvResult.TLV_RESULT_OK, item.readBuffer(buffer, out len));
            return buffer.Take((int)len).ToArray();
        }

        [Fact]
        public void FleetProductDataMakesAFleetCard()
        {
            // Two items with product codes 10 and 30 are added in that order, and
            // readFleetCardProductData later returns them by zero-based index in the same order.
            byte[] diesel = SaleItem("1", "10", "1000", "2"), lpg = SaleItem("2", "30", "250", "1");
            Assert.Equal(ecr_status.ECR_OK, EcrLib.addFleetCardProductData(diesel, (uint)diesel.Length));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.addFleetCardProductData(lpg, (uint)lpg.Length));
            Accepted(TRANS_SALE, "1250");
            Assert.True(Out<bool>(EcrLib.readIfIsFleetCardIndicator));
            Assert.False(Out<bool>(EcrLib.readIfIsFleetCardSignature));
            Assert.False(Out<bool>(EcrLib.readIfIsFleetCardWithoutAmountOnCustomerCopy));
            byte[] data = new byte[64];
            uint len;
            // The test sets no vehicle or driver number. The terminal returns them as ASCII bytes
            // of length len.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readFleetCardData(TlvTag.TAG_FLEET_CARD_TAG_VEHICLE_NR, data, out len));
            Assert.Equal("0042", Encoding.ASCII.GetString(data, 0, (int)len));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readFleetCardData(TlvTag.TAG_FLEET_CARD_TAG_DRIVER_NR, data, out len));
            Assert.Equal("0007", Encoding.ASCII.GetString(data, 0, (int)len));

            string dieselName = Read(sb => EcrLib.readFleetCardProductName("10", sb));
            Assert.Equal("Olej napędowy", dieselName);
            Assert.Equal("LPG", Read(sb => EcrLib.readFleetCardProductName("30", sb)));
            // Code 20 was never added, so no product name exists for it.
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readFleetCardProductName("20", new StringBuilder(64)));
            string[] names = { dieselName, "LPG" };
            for (uint i = 0; i < 2; i++)
            {
                Assert.Equal(ecr_status.ECR_OK, EcrLib.readFleetCardProductData(i, data, out len));
                var product = new TlvStorage();
                Assert.Equal(TlvStorage.TlvResult.TLV_RESULT_OK, product.setBuffer(data, len));
                var name = new StringBuilder(64);
                // Each returned product is a TLV item, and its TAG_FLEET_CARD_TAG_PRODUCT_NAMES
                // must equal the name found by product code.
                product.readTagStr(TlvTag.TAG_FLEET_CARD_TAG_PRODUCT_NAMES, name);
                Assert.Equal(names[i], name.ToString());
            }
            // Index 2 is past the two items, so any status but ECR_OK passes.
            Assert.NotEqual(ecr_status.ECR_OK, EcrLib.readFleetCardProductData(2, data, out len));
            // A single byte is refused as product data.
            Assert.Equal(ecr_status.ECR_ARGUMENT_INVALID, EcrLib.addFleetCardProductData(new byte[] { 0xDF }, 1));
        }

        [Fact]
        public void MspDataComesBack()
        {
            var item = new TlvStorage();
            item.addTagStr(TlvTag.TAG_MSP_TAG_ACCOUNT_TYPE, "1");
            item.addTagStr(TlvTag.TAG_MSP_TAG_AMOUNT, "500");
            byte[] buffer = new byte[64];
            uint len;
            // The result of readBuffer is not asserted here; len carries the serialized size
            // passed to addMSPData.
            item.readBuffer(buffer, out len);
            Assert.Equal(ecr_status.ECR_OK, EcrLib.addMSPData(buffer, len));
            Accepted(TRANS_SALE, "1250");
            // readMSPData gives back the same bytes as uppercase hex with two digits per byte, so
            // the sent buffer is encoded the same way before the comparison.
            string hex = string.Concat(buffer.Take((int)len).Select(b => b.ToString("X2")));
            Assert.Equal(hex, Read(EcrLib.readMSPData));
        }
    }
}
