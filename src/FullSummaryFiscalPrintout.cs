/*
 * Drives a fiscal full-summary printout with native start, add-entry and finish calls on the
 * inherited printoutCtx and the shared EcrLib.ecrCtx. finishPrintout emits one last entry via
 * addPrintoutEntry and only then closes the printout, returning the entry's failure code instead
 * if it is not pr_ok.
 */
using System;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    using printoutCtx = System.IntPtr;
    using ecrCtx = System.IntPtr;

    class FullSummaryFiscalPrintout : ExtendedPrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_startFiscalFullSummary(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_addFiscalFullSummaryEntry(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_finishFiscalFullSummary(printoutCtx printoutCtx, ecrCtx ecrCtx);

        public override pr_Result startPrintout()
        {
            return pr_startFiscalFullSummary(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result addPrintoutEntry()
        {
            return pr_addFiscalFullSummaryEntry(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result finishPrintout()
        {
            // This is dispatched through the virtual method, so an override in a derived class
            // would take its place.
            pr_Result result = this.addPrintoutEntry();
            // On failure, pr_finishFiscalFullSummary is not called and the printout stays open on
            // the native side.
            if (result != pr_Result.pr_ok)
            {
                return result;
            }

            return pr_finishFiscalFullSummary(printoutCtx, EcrLib.ecrCtx);
        }
    }
}
