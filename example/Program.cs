/*
 * Runs one session with the terminal in a fixed order: initialize, link, a sale with its merchant
 * copy, the day's closing with its printout, then cleanup. Each status is printed rather than
 * checked, so only a failed initialize ends the run early, and a printout is shown only when it
 * was built successfully.
 */
using System;
using EcrLibrary;

namespace Example
{
    /// <summary>
    /// A cash register's use of EcrLibrary: start the library, link to the terminal, sell, print the
    /// merchant copy, close the day and print the closing-day printout, stop.
    /// The terminal's address is the first argument (default: this machine).
    /// </summary>
    class Program
    {
        /// <summary>
        /// Drains a handler that has already been prepared or finished, calling getNextLine until
        /// it returns anything but pr_ok and indenting each line with "  | ".
        /// </summary>
        static void Print(PrintoutHandler printout)
        {
            EcrPrintoutLine line;
            while (printout.getNextLine(out line) == pr_Result.pr_ok)
                Console.WriteLine("  | " + line.text);
        }

        static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1";
            Console.WriteLine("Library version: " + EcrLib.getVersion());
            if (EcrLib.initialize() != ecr_status.ECR_OK)
            {
                Console.WriteLine("initialize failed");
                // Exit code 1 is returned only on this path, and cleanup is never reached here.
                return 1;
            }
            Console.WriteLine("Link to " + address + ": " + EcrLib.setTcpIpLink(address, 3000, 30000));
            EcrLib.setHandleTerminalRequests(ecr_HandlingTerminalRequestsMode.REQUESTS_HANDLE_NONE);

            EcrLib.setTransactionType(ecr_transactionType.TRANS_SALE);
            // The amount goes in as a string of minor units, so "1250" is the 12.50 named in the
            // message below.
            EcrLib.setTransactionAmount("1250");
            ecr_transactionResult result;
            Console.WriteLine("Sale of 12.50 PLN: " + EcrLib.startTransaction());
            EcrLib.readTransactionResult(out result);
            Console.WriteLine("Result: " + result);
            SimplePrintoutHandler merchantCopy = EcrLib.getTransactionMerchantPrintoutHandler();
            // preparePrintout builds the merchant copy, and its lines are printed only if that
            // succeeds.
            if (merchantCopy.preparePrintout() == pr_Result.pr_ok)
                Print(merchantCopy);

            EcrLib.setTransactionType(ecr_transactionType.TRANS_RECONCILE);
            Console.WriteLine("Closing the day: " + EcrLib.startTransaction());
            // The order matters: getBatchSummary loads the batch, startPrintout opens the
            // printout, each ECR_OK from getSingleTransactionFromBatch adds one entry, and
            // finishPrintout must succeed before any line is read.
            EcrLib.getBatchSummary();
            ExtendedPrintoutHandler closingDay = EcrLib.getClosingDayPrintoutHandler();
            closingDay.startPrintout();
            while (EcrLib.getSingleTransactionFromBatch() == ecr_status.ECR_OK)
                closingDay.addPrintoutEntry();
            if (closingDay.finishPrintout() == pr_Result.pr_ok)
                Print(closingDay);

            EcrLib.cleanup();
            return 0;
        }
    }
}
