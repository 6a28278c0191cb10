/*
 * Drives the non-fiscal full transaction-analysis printout with native start, per-entry, summary
 * and finish calls, all on the inherited printoutCtx and the shared EcrLib.ecrCtx. Entries come
 * from addPrintoutEntry, while finishPrintout writes the summary and then finishes, returning the
 * summary's result when it is not pr_ok.
 */
using System;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    using printoutCtx = System.IntPtr;
    using ecrCtx = System.IntPtr;

    class FullTransactionAnalysisPrintout : ExtendedPrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_startTransactionAnalysis(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_addFullTransactionAnalysisEntry(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_addFullTransactionAnalysisSummary(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_finishTransactionAnalysis(printoutCtx printoutCtx, ecrCtx ecrCtx);

        public override pr_Result startPrintout()
        {
            return pr_startTransactionAnalysis(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result addPrintoutEntry()
        {
            return pr_addFullTransactionAnalysisEntry(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result finishPrintout()
        {
            // The summary uses its own native function rather than addPrintoutEntry, so no extra
            // entry line is added here.
            pr_Result result = pr_addFullTransactionAnalysisSummary(printoutCtx, EcrLib.ecrCtx);
            // For example, if the summary call fails, that code is returned and
            // pr_finishTransactionAnalysis is never called.
            if (result != pr_Result.pr_ok)
            {
                return result;
            }

            return pr_finishTransactionAnalysis(printoutCtx, EcrLib.ecrCtx);
        }
    }
}
