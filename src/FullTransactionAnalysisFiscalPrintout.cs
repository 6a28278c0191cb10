/*
 * Drives a fiscal full transaction-analysis printout. startPrintout and addPrintoutEntry map to
 * native start and per-entry calls on the inherited printoutCtx and the shared EcrLib.ecrCtx.
 * finishPrintout calls a separate native summary function rather than addPrintoutEntry, then the
 * native finish. Every step returns the native pr_Result unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    using printoutCtx = System.IntPtr;
    using ecrCtx = System.IntPtr;

    class FullTransactionAnalysisFiscalPrintout : ExtendedPrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_startFiscalTransactionAnalysis(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_addFiscalFullTransactionAnalysisEntry(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_addFiscalFullTransactionAnalysisSummary(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_finishFiscalTransactionAnalysis(printoutCtx printoutCtx, ecrCtx ecrCtx);

        public override pr_Result startPrintout()
        {
            return pr_startFiscalTransactionAnalysis(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result addPrintoutEntry()
        {
            return pr_addFiscalFullTransactionAnalysisEntry(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result finishPrintout()
        {
            // The summary is printed directly through its own native call, so overriding
            // addPrintoutEntry does not affect this step.
            pr_Result result = pr_addFiscalFullTransactionAnalysisSummary(printoutCtx, EcrLib.ecrCtx);
            // A failed summary is returned as is, and pr_finishFiscalTransactionAnalysis is
            // skipped.
            if (result != pr_Result.pr_ok)
            {
                return result;
            }

            return pr_finishFiscalTransactionAnalysis(printoutCtx, EcrLib.ecrCtx);
        }
    }
}
