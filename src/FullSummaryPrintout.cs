/*
 * Drives the non-fiscal full-summary printout with native start, add-entry and finish calls on the
 * inherited printoutCtx and the shared EcrLib.ecrCtx. finishPrintout adds one more entry before
 * closing and stops with that entry's result if it is not pr_ok.
 */
using System;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    using printoutCtx = System.IntPtr;
    using ecrCtx = System.IntPtr;

    class FullSummaryPrintout : ExtendedPrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_startFullSummary(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_addFullSummaryEntry(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_finishFullSummary(printoutCtx printoutCtx, ecrCtx ecrCtx);

        public override pr_Result startPrintout()
        {
            return pr_startFullSummary(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result addPrintoutEntry()
        {
            return pr_addFullSummaryEntry(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result finishPrintout()
        {
            // The virtual call means a derived override would supply this final entry.
            pr_Result result = this.addPrintoutEntry();
            // For example, an entry failure is returned immediately and pr_finishFullSummary never
            // runs.
            if (result != pr_Result.pr_ok)
            {
                return result;
            }

            return pr_finishFullSummary(printoutCtx, EcrLib.ecrCtx);
        }
    }
}
