/*
 * Tests reports built from a four-transaction batch: a summary report by cardset, a report
 * filtered by cardset, a multicurrency report, a report for one currency and a reset report. They
 * also test closing the day and the currency-conversion and transaction analyses. Each report is
 * first generated on the terminal and then read back one piece at a time. Per-cardset summary
 * calls step through the entries in turn until ECR_DATA_MISSING, and the total summary is read
 * from the batch count and amount-sum tags.
 */
using System.Text;
using EcrLibrary;
using Xunit;
using static EcrLibrary.ecr_transactionType;

namespace EcrLibrary.Tests
{
    public class ReportTests : TerminalTest
    {
        /// <summary>
        /// Every test starts from the same batch: two sales on the default application, one sale on
        /// the card's second application and one refund. The refund is subtracted from its cardset,
        /// so VISA holds 1250 + 700 − 200 = 1750 over 3 transactions, MASTERCARD holds 300 over 1,
        /// and the total is 2050 over 4.
        /// </summary>
        public ReportTests()
        {
            Accepted(TRANS_SALE, "1250");
            Accepted(TRANS_SALE, "700");
            OnSecondApplication(TRANS_SALE, "300");
            Accepted(TRANS_REFUND, "200");
        }

        /// <summary>
        /// Joins the entry's name, count and sum with single spaces so that one string comparison
        /// checks all three fields.
        /// </summary>
        static string Entry(uint id)
        {
            string name;
            uint count;
            long sum;
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readReportEntry(id, out name, out count, out sum));
            return name + " " + count + " " + sum;
        }

        /// <summary>
        /// The count tag holds decimal text, which is parsed here; a non-numeric value throws
        /// instead of returning zero.
        /// </summary>
        static uint Count(TlvTag tag = TlvTag.TAG_BATCH_TRANSACTION_COUNT)
        {
            return uint.Parse(Tag(tag));
        }

        [Fact]
        public void TheSummaryReportSumsTheBatchByCardset()
        {
            Assert.Equal(ecr_status.ECR_OK, EcrLib.generateReport());
            Assert.Equal("Raport bieżący", Read(EcrLib.readReportTitle));
            Assert.Equal("VISA 3 1750", Entry(0));
            Assert.Equal("MASTERCARD 1 300", Entry(1));
            // Each call moves on to the next cardset and fills the transaction fields. The call
            // after the last cardset returns ECR_DATA_MISSING.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.getReportCardsetSummary());
            Assert.Equal("VISA", Read(EcrLib.readTransactionCardsetName));
            Assert.Equal("1750", Tag(TlvTag.TAG_TOTAL_AMOUNT_SUM));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.getReportCardsetSummary());
            Assert.Equal("MASTERCARD", Read(EcrLib.readTransactionCardsetName));
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.getReportCardsetSummary());
            Assert.Equal(ecr_status.ECR_OK, EcrLib.getReportTotalSummary());
            Assert.Equal(4u, Count());
            Assert.Equal("2050", Tag(TlvTag.TAG_TOTAL_AMOUNT_SUM));

            // The last transaction is the refund added by the constructor, so its amount is 200.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.getLastTransactionData());
            Assert.Equal("200", Read(EcrLib.readTransactionAmount));

            // Limiting the report to cardset 2 leaves only MASTERCARD, and the entry-id setting
            // puts the id in front of the name. A second entry is therefore missing.
            EcrLib.setCardsetId(2);
            EcrLib.setEntryIdReport(true);
            Assert.Equal(ecr_status.ECR_OK, EcrLib.generateReport());
            Assert.Equal("2 MASTERCARD 1 300", Entry(0));
            string name;
            uint count;
            long sum;
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.readReportEntry(1, out name, out count, out sum));

            EcrLib.setTransactionCurrency("EUR");
            Accepted(TRANS_SALE, "1000");
            EcrLib.setMulticurrencyReport(true);
            Assert.Equal(ecr_status.ECR_OK, EcrLib.generateReport());
            // With the EUR sale added there are two currencies, and index 1 is EUR. The entry
            // reader takes the currency index first and the entry index second.
            Assert.True(Out<bool>(EcrLib.readIfReportIsMulticurrency));
            Assert.Equal(2u, Out<uint>(EcrLib.readReportCurrencyNumber));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.readMulticurrencyReportCurrency(1, out name));
            Assert.Equal("EUR", name);
            Assert.Equal(ecr_status.ECR_OK, EcrLib.ecr_readMulticurrencyReportEntry(1, 0, out name, out count, out sum));
            Assert.Equal("VISA 1 1000", name + " " + count + " " + sum);
            Assert.Equal(ecr_status.ECR_OK, EcrLib.ecr_readMulticurrencyReportEntry(0, 1, out name, out count, out sum));
            Assert.Equal("MASTERCARD 1 300", name + " " + count + " " + sum);

            EcrLib.setMulticurrencyReport(true);
            // Choosing currency 978 leaves one currency, whose single entry is the EUR sale read
            // through the plain entry reader.
            EcrLib.setCurrencyId(978);
            Assert.Equal(ecr_status.ECR_OK, EcrLib.generateReport());
            Assert.Equal("VISA 1 1000", Entry(0));
            Assert.Equal(1u, Out<uint>(EcrLib.readReportCurrencyNumber));

            EcrLib.setResetReport(true);
            Assert.Equal(ecr_status.ECR_OK, EcrLib.generateReport());
            Assert.Equal("Raport zerujący", Read(EcrLib.readReportTitle));
            // The report generated after the reset report has no cardset summaries, which shows
            // the reset emptied the batch.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.generateReport());
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.getReportCardsetSummary());
        }

        [Fact]
        public void ClosingTheDayClosesTheBatch()
        {
            // The pre-authorization is left incomplete, so the reconcile reports that state. The
            // pre-authorization does not appear in the batch count or sum, which remain 4 and
            // 2050.
            string preauth = Accepted(TRANS_PREAUTH, "5000");
            Assert.Equal(ecr_status.ECR_OK, Run(TRANS_RECONCILE));
            Assert.Equal(ecr_batchStatus.BATCH_SUCCESS_INCOMPLETED_PREAUTH, Out<ecr_batchStatus>(EcrLib.readBatchStatus));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.getBatchSummary());
            Assert.Equal("1", Tag(TlvTag.TAG_BATCH_NUMBER));
            Assert.Equal(4u, Count());
            Assert.Equal("2050", Tag(TlvTag.TAG_TOTAL_AMOUNT_SUM));
            // The batch lists its transactions one per call in the order they were run, with no
            // sign on the refund amount.
            foreach (string amount in new[] { "1250", "700", "300", "200" })
            {
                Assert.Equal(ecr_status.ECR_OK, EcrLib.getSingleTransactionFromBatch());
                Assert.Equal(amount, Read(EcrLib.readTransactionAmount));
            }
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.getSingleTransactionFromBatch());
            Assert.Equal(ecr_status.ECR_OK, EcrLib.generateReport());
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.getReportCardsetSummary());

            // Completing the earlier pre-authorization by its transaction number lets the next
            // reconcile succeed fully. That reconcile opens batch 2, which holds only the
            // completion.
            EcrLib.setNumberOfTransactionToComplete(preauth);
            Accepted(TRANS_COMPLETION, "5000");
            Assert.Equal(ecr_status.ECR_OK, Run(TRANS_RECONCILE));
            Assert.Equal(ecr_batchStatus.BATCH_SUCCESS, Out<ecr_batchStatus>(EcrLib.readBatchStatus));
            Assert.Equal(ecr_status.ECR_OK, EcrLib.getBatchSummary());
            Assert.Equal("2", Tag(TlvTag.TAG_BATCH_NUMBER));
            Assert.Equal(1u, Count());
        }

        [Fact]
        public void AnalysesSumConvertedSalesAndListTheBatch()
        {
            EcrLib.setTransactionCurrency("EUR");
            Accepted(TRANS_SALE, "1000");
            // The EUR sale's amount in the terminal currency is kept so that the analyses'
            // converted sums can be compared with it.
            string inPln = Read(EcrLib.readTransactionAmountInTerminalCurrency);
            Assert.Equal(ecr_status.ECR_OK, EcrLib.generateDccAnalysis());
            Assert.Equal(ecr_status.ECR_OK, EcrLib.getTransactionDccAnalysisCurrencySummary());
            Assert.Equal("EUR", Read(EcrLib.readTransactionCurrencyLabel));
            Assert.Equal("1000", Tag(TlvTag.TAG_TOTAL_AMOUNT_SUM));
            Assert.Equal(inPln, Read(EcrLib.readTransactionAmountInTerminalCurrency));
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.getTransactionDccAnalysisCurrencySummary());
            // The DCC total is summed in the terminal currency, so with one converted sale it
            // equals the saved amount.
            Assert.Equal(ecr_status.ECR_OK, EcrLib.getTransactionDccAnalysisTotalSummary());
            Assert.Equal(1u, Count());
            Assert.Equal(inPln, Tag(TlvTag.TAG_TOTAL_AMOUNT_SUM));

            Assert.Equal(ecr_status.ECR_OK, EcrLib.generateTransactionAnalysis());
            foreach (string amount in new[] { "1250", "700", "300", "200", "1000" })
            {
                Assert.Equal(ecr_status.ECR_OK, EcrLib.getTransactionAnalysisDetails());
                Assert.Equal(amount, Read(EcrLib.readTransactionAmount));
            }
            Assert.Equal(ecr_status.ECR_DATA_MISSING, EcrLib.getTransactionAnalysisDetails());
            Assert.Equal(ecr_status.ECR_OK, EcrLib.getTransactionAnalysisSummary());
            Assert.Equal(5u, Count());
            // The transaction analysis covers all five transactions. Its sum adds the EUR sale in
            // terminal currency to the batch's 2050; with a converted amount of 4300, for example,
            // the expected sum is 6350.
            Assert.Equal((2050 + int.Parse(inPln)).ToString(), Tag(TlvTag.TAG_TOTAL_AMOUNT_SUM));

            // Once the connection is closed, report generation fails with ECR_FAIL.
            EcrLib.closeConnection();
            Assert.Equal(ecr_status.ECR_FAIL, EcrLib.generateReport());
        }
    }
}
