/*
 * Drives the non-fiscal DCC analysis printout with native start, add-entry and finish calls on the
 * inherited printoutCtx and the shared EcrLib.ecrCtx. Finishing always adds one more entry first
 * and returns that entry's failure code instead of closing the printout.
 */
using System;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    using printoutCtx = System.IntPtr;
    using ecrCtx = System.IntPtr;

    class DccAnalysisPrintout : ExtendedPrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_startDccAnalysis(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_addDccAnalysisEntry(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_finishDccAnalysis(printoutCtx printoutCtx, ecrCtx ecrCtx);

        public override pr_Result startPrintout()
        {
            return pr_startDccAnalysis(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result addPrintoutEntry()
        {
            return pr_addDccAnalysisEntry(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result finishPrintout()
        {
            // Because this goes through the virtual method, a derived override would be used.
            pr_Result result = this.addPrintoutEntry();
            // For example, if the extra entry fails, pr_finishDccAnalysis is skipped and its error
            // code is returned.
            if (result != pr_Result.pr_ok)
            {
                return result;
            }

            return pr_finishDccAnalysis(printoutCtx, EcrLib.ecrCtx);
        }
    }
}
