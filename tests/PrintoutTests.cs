/*
 * Checks the printouts the library builds from transaction and report data. Simple handlers are
 * used as preparePrintout followed by getNextLine until the end. Extended handlers need
 * startPrintout, one addPrintoutEntry per record loaded by a source call, an optional total call,
 * and finishPrintout, and the Extended helper runs these in that order. The static PrintoutHandler
 * settings changed here for the signature line, hidden address, dictionary phrases and fiscal line
 * layout are set back in finally blocks, because they affect later printouts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;
using EcrLibrary;
using Xunit;
using static EcrLibrary.ecr_transactionType;

namespace EcrLibrary.Tests
{
    public class PrintoutTests : TerminalTest
    {
        /// <summary>Reads every line, checking their numbers and count and the end.</summary>
        static List<EcrPrintoutLine> Lines(PrintoutHandler printout)
        {
            var lines = new List<EcrPrintoutLine>();
            EcrPrintoutLine line;
            while (printout.getNextLine(out line) == pr_Result.pr_ok)
            {
                // Line numbers start at 1 and rise by one with no gaps, and no line text may
                // contain a NUL character.
                Assert.Equal((uint)lines.Count + 1, line.lineNumber);
                Assert.DoesNotContain('\0', line.text);
                lines.Add(line);
            }
            // The reported line count must equal the number of lines read, and one more call past
            // the end must still fail rather than start over.
            Assert.Equal(printout.getNumberOfLines(), (uint)lines.Count);
            Assert.NotEqual(pr_Result.pr_ok, printout.getNextLine(out line));
            return lines;
        }

        static string Money(decimal value)
        {
            // Invariant culture keeps the dot as the separator, so 15.5m gives "15.50" on any
            // machine locale.
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        static string[] Prepared(SimplePrintoutHandler printout)
        {
            Assert.Equal(pr_Result.pr_ok, printout.preparePrintout());
            return Lines(printout).Select(l => l.text).ToArray();
        }

        static string[] Extended(ExtendedPrintoutHandler printout, Func<ecr_status> next, Func<ecr_status> total)
        {
            Assert.Equal(pr_Result.pr_ok, printout.startPrintout());
            // Each ECR_OK from next loads one record, which addPrintoutEntry then adds. total is
            // null for printouts that have no total call.
            while (next() == ecr_status.ECR_OK)
                Assert.Equal(pr_Result.pr_ok, printout.addPrintoutEntry());
            if (total != null)
                Assert.Equal(ecr_status.ECR_OK, total());
            Assert.Equal(pr_Result.pr_ok, printout.finishPrintout());
            return Lines(printout).Select(l => l.text).ToArray();
        }

        [Fact]
        public void TransactionPrintoutsHoldTheTransaction()
        {
            // The sale run through OnSecondApplication comes back on a different cardset than the
            // Accepted sales, which the card lines below check.
            string number = OnSecondApplication(TRANS_SALE, "1250");
            string date = Read(EcrLib.readTransactionDate);
            string[] merchant = Prepared(EcrLib.getTransactionMerchantPrintoutHandler());
            string[] customer = Prepared(EcrLib.getTransactionCustomerPrintoutHandler());
            Assert.Contains("12.50 PLN", merchant);
            // The merchant copy shows the first six and last four card digits and a signature
            // line. The customer copy shows only the last four digits, has no signature line, and
            // ends with "KOPIA DLA KLIENTA".
            Assert.Contains("KARTA: MASTERCARD 541333******4111", merchant);
            Assert.Contains("NR TRANSAKCJI: " + number, merchant);
            Assert.Contains(merchant, l => l.StartsWith("DATA: " + date));
            Assert.Contains("ul. Złota 12", merchant);
            Assert.Contains("PODPIS KLIENTA", merchant);
            Assert.Contains("KARTA: MASTERCARD ************4111", customer);
            Assert.DoesNotContain("PODPIS KLIENTA", customer);
            Assert.Equal("KOPIA DLA KLIENTA", customer.Last());

            string[] fiscal = Prepared(EcrLib.getTransactionMerchantFiscalPrintoutHandler());
            // The fiscal merchant printout must start with exactly these three lines in this
            // order.
            Assert.Equal(new[] { "KWOTA: 12.50 PLN", "KARTA: MASTERCARD 541333******4111", "NR TRANSAKCJI: " + number }, fiscal.Take(3));
            Assert.Contains("KARTA: MASTERCARD ************4111", Prepared(EcrLib.getTransactionCustomerFiscalPrintoutHandler()));

            // These setters are static and change every later printout, so they are reset in
            // finally even if an assertion fails.
            PrintoutHandler.setUsingSignatureVerifiedLine(true);
            PrintoutHandler.setHidingAddress(true);
            try
            {
                merchant = Prepared(EcrLib.getTransactionMerchantPrintoutHandler());
                // With both settings on, the signature line is replaced by the verified one and
                // the address line is left out.
                Assert.Contains("PODPIS ZWERYFIKOWANY", merchant);
                Assert.DoesNotContain("PODPIS KLIENTA", merchant);
                Assert.DoesNotContain("ul. Złota 12", merchant);
            }
            finally
            {
                PrintoutHandler.setUsingSignatureVerifiedLine(false);
                PrintoutHandler.setHidingAddress(false);
            }
        }

        [Fact]
        public void SettingsChangeTheNextPrintout()
        {
            Accepted(TRANS_SALE, "1250");
            var printout = EcrLib.getTransactionMerchantPrintoutHandler();
            // Line lengths are set per handler, and 0 is refused. "KARTA: VISA 476173**" is cut at
            // 20 characters, the normal length, and the first big line "SPRZ" is cut at 4.
            Assert.Equal(pr_Result.pr_ok, printout.setNormalLineLen(20));
            Assert.Equal(pr_Result.pr_ok, printout.setSmallLineLen(5));
            Assert.Equal(pr_Result.pr_ok, printout.setBigLineLen(4));
            Assert.NotEqual(pr_Result.pr_ok, printout.setNormalLineLen(0));
            Assert.Equal(pr_Result.pr_ok, printout.preparePrintout());
            List<EcrPrintoutLine> lines = Lines(printout);
            Assert.Contains("KARTA: VISA 476173**", lines.Select(l => l.text));
            Assert.All(lines.Where(l => l.size == pr_Size.SIZE_NORMAL), l => Assert.True(l.text.Length <= 20));
            Assert.Equal("KOPIA", lines.Last().text);
            Assert.Equal("SPRZ", lines.First(l => l.size == pr_Size.SIZE_BIG).text);

            // Each run gets a fresh temporary directory so the dictionary file stays apart from
            // other runs. The directory is deleted in finally.
            string dir = Path.Combine(Path.GetTempPath(), "ecr-dictionary-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "pl.txt"), "12=KOD AUT.\n");
            try
            {
                PrintoutHandler.setDictionaryPhrase(pr_Dictionary.PHRASE_AMOUNT, "DO ZAPŁATY");
                // Phrases and texts are paired by position, so a phrase with no matching text is
                // refused.
                Assert.Equal(pr_Result.pr_ok, PrintoutHandler.setupDictionary(new[] { pr_Dictionary.PHRASE_NUMBER }, new[] { "NUMER" }));
                Assert.NotEqual(pr_Result.pr_ok, PrintoutHandler.setupDictionary(new[] { pr_Dictionary.PHRASE_NUMBER }, new string[0]));
                // setupDictionaryFromFile looks up its file name in this directory, so the path
                // must be set first. A file that does not exist is refused.
                PrintoutHandler.setLanguageFilesDefaultPath(dir);
                Assert.Equal(pr_Result.pr_ok, PrintoutHandler.setupDictionaryFromFile("pl.txt"));
                Assert.NotEqual(pr_Result.pr_ok, PrintoutHandler.setupDictionaryFromFile("missing.txt"));
                PrintoutHandler.setFiscalFormatLine(pr_FiscalFormatId.FISCAL_AMOUNT, new EcrFiscalFormatLine { lineId = 6, lineLen = 12 });
                string[] texts = Prepared(EcrLib.getTransactionMerchantPrintoutHandler());
                Assert.Contains("DO ZAPŁATY", texts);
                Assert.Contains(texts, t => t.StartsWith("NUMER: "));
                Assert.Contains(texts, t => t.StartsWith("KOD AUT.: "));
                string[] fiscal = Prepared(EcrLib.getTransactionMerchantFiscalPrintoutHandler());
                Assert.Equal("DO ZAPŁATY: ", fiscal[5]);
                Assert.Equal("", fiscal[0]);
            }
            finally
            {
                PrintoutHandler.setupDictionary(new[] { pr_Dictionary.PHRASE_AMOUNT, pr_Dictionary.PHRASE_NUMBER, pr_Dictionary.PHRASE_AUTH_CODE },
                    new[] { "KWOTA", "NR TRANSAKCJI", "KOD AUTORYZACJI" });
                PrintoutHandler.setFiscalFormatLine(pr_FiscalFormatId.FISCAL_AMOUNT, new EcrFiscalFormatLine { lineId = 1 });
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AnEvoucherSaleHasItsPictures()
        {
            // An e-voucher start needs an operation type and an EAN first, otherwise it returns
            // ECR_DATA_MISSING.
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.startEvoucherTransaction());
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setEvoucherOperationType(3));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.setEvoucherEan("5901234123457"));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.startEvoucherTransaction());
            foreach (var printout in new[] { EcrLib.getEvoucherMerchantPrintoutHandler(), EcrLib.getEvoucherCustomerPrintoutHandler() })
            {
                Assert.Equal(pr_Result.pr_ok, printout.preparePrintout());
                List<EcrPrintoutLine> lines = Lines(printout);
                var logo = new StringBuilder(128);
                var barcode = new StringBuilder(128);
                var qrcode = new StringBuilder(256);
                Assert.Equal(pr_Result.pr_ok, printout.getEvoucherLogo(logo));
                Assert.Equal(pr_Result.pr_ok, printout.getEvoucherBarcode(barcode));
                Assert.Equal(pr_Result.pr_ok, printout.getEvoucherQrcode(qrcode));
                // Both copies carry the same pictures. The logo name contains operation type 3,
                // the barcode starts with the EAN, and the QR text starts with "EV|", the EAN and
                // "|". The logo and barcode lines hold the same text the getters return.
                Assert.Equal("evoucher_3.bmp", logo.ToString());
                Assert.StartsWith("5901234123457", barcode.ToString());
                Assert.StartsWith("EV|5901234123457|", qrcode.ToString());
                Assert.Equal(logo.ToString(), lines.Single(l => l.picType == pr_PictureType.PIC_LOGO).text);
                Assert.Equal(barcode.ToString(), lines.Single(l => l.picType == pr_PictureType.PIC_BARCODE).text);
                Assert.Equal(pr_LineType.LINE_PICTURE, lines.Single(l => l.picType == pr_PictureType.PIC_QRCODE).lineType);
            }
            // A card transaction printout has no e-voucher logo to give.
            Assert.NotEqual(pr_Result.pr_ok, EcrLib.getTransactionMerchantPrintoutHandler().getEvoucherLogo(new StringBuilder(128)));
        }

        [Fact]
        public void ReportPrintoutsFollowTheBatch()
        {
            Accepted(TRANS_SALE, "1250");
            OnSecondApplication(TRANS_SALE, "300");
            EcrLib.setTransactionCurrency("EUR");
            Accepted(TRANS_SALE, "1000");
            // This is the euro sale's converted amount in PLN, and the totals below add it to
            // 12.50 + 3.00. For example, with 4429 minor units it is 44.29, and the short summary
            // total reads "RAZEM 3 59.79 PLN".
            decimal euroSale = int.Parse(Read(EcrLib.readTransactionAmountInTerminalCurrency)) / 100m;
            string inPln = Money(euroSale);
            // Before any report is generated, extended report handlers refuse to start or to add
            // entries.
            Assert.NotEqual(pr_Result.pr_ok, EcrLib.getFullSummaryPrintoutHandler().startPrintout());
            Assert.NotEqual(pr_Result.pr_ok, EcrLib.getClosingDayPrintoutHandler().addPrintoutEntry());

            EcrLib.generateReport();
            foreach (var printout in new[] { EcrLib.getShortSummaryPrintoutHandler(), EcrLib.getShortSummaryFiscalPrintoutHandler() })
                Assert.Contains("RAZEM 3 " + Money(15.50m + euroSale) + " PLN", Prepared(printout));
            Assert.Contains("WYDRUK NIEFISKALNY", Prepared(EcrLib.getShortSummaryFiscalPrintoutHandler()));
            foreach (var printout in new[] { EcrLib.getFullSummaryPrintoutHandler(), EcrLib.getFullSummaryFiscalPrintoutHandler() })
            {
                // The report is generated again for each handler so its entries come from a fresh
                // report, not the one the previous loop read to the end.
                EcrLib.generateReport();
                string[] lines = Extended(printout, EcrLib.getReportCardsetSummary, EcrLib.getReportTotalSummary);
                Assert.Contains("VISA 2 " + Money(12.50m + euroSale) + " PLN", lines);
                Assert.Contains("MASTERCARD 1 3.00 PLN", lines);
                Assert.StartsWith("RAZEM 3 ", lines.Last());
            }
            foreach (var printout in new[] { EcrLib.getDccAnalysisPrintoutHandler(), EcrLib.getDccAnalysisFiscalPrintoutHandler() })
            {
                EcrLib.generateDccAnalysis();
                string[] lines = Extended(printout, EcrLib.getTransactionDccAnalysisCurrencySummary, EcrLib.getTransactionDccAnalysisTotalSummary);
                // The DCC analysis ends with one line for the single EUR sale, showing its euro
                // amount beside the PLN amount, followed by the total.
                Assert.Equal(new[] { "EUR 1 10.00 EUR (" + inPln + " PLN)", "RAZEM 1 " + inPln + " PLN" }, lines.Skip(lines.Length - 2));
            }
            EcrLib.generateTransactionAnalysis();
            Assert.Contains("2 SPRZEDAŻ MASTERCARD 3.00 PLN", Prepared(EcrLib.getShortTransactionAnalysisFiscalPrintoutHandler()));
            Assert.StartsWith("RAZEM 3 ", Prepared(EcrLib.getShortTransactionAnalysisPrintoutHandler()).Last());
            foreach (var printout in new[] { EcrLib.getFullTransactionAnalysisPrintoutHandler(), EcrLib.getFullTransactionAnalysisFiscalPrintoutHandler() })
            {
                EcrLib.generateTransactionAnalysis();
                string[] lines = Extended(printout, EcrLib.getTransactionAnalysisDetails, null);
                // Transaction analysis numbers the sales in the order they ran and keeps the EUR
                // sale in euros. The RAZEM line closes the list.
                Assert.Equal(new[] { "1 SPRZEDAŻ VISA 12.50 PLN", "2 SPRZEDAŻ MASTERCARD 3.00 PLN", "3 SPRZEDAŻ VISA 10.00 EUR" }, lines.Skip(lines.Length - 4).Take(3));
                Assert.StartsWith("RAZEM 3 ", lines.Last());
            }
            // After the reconcile, getBatchSummary is called again for each closing-day handler
            // before its entries are read. Each printout names "PACZKA: 1" and lists all three
            // sales.
            Assert.Equal(ecr_status.ECR_OK, Run(TRANS_RECONCILE));
            foreach (var printout in new[] { EcrLib.getClosingDayPrintoutHandler(), EcrLib.getClosingDayFiscalPrintoutHandler() })
            {
                EcrLib.getBatchSummary();
                string[] lines = Extended(printout, EcrLib.getSingleTransactionFromBatch, null);
                Assert.Contains("PACZKA: 1", lines);
                Assert.Equal(3, lines.Count(l => l.Contains(" SPRZEDAŻ ")));
                Assert.StartsWith("RAZEM 3 ", lines.Last());
            }
        }
    }
}
