/*
 * Drives a fiscal DCC analysis printout with native start, add-entry and finish calls on the
 * inherited printoutCtx and the shared EcrLib.ecrCtx. finishPrintout first emits one more entry
 * through addPrintoutEntry and only closes the printout if that entry succeeds.
 */
using System;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    using printoutCtx = System.IntPtr;
    using ecrCtx = System.IntPtr;

    class DccAnalysisFiscalPrintout : ExtendedPrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_startFiscalDccAnalysis(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_addFiscalDccAnalysisEntry(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_finishFiscalDccAnalysis(printoutCtx printoutCtx, ecrCtx ecrCtx);

        public override pr_Result startPrintout()
        {
            return pr_startFiscalDccAnalysis(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result addPrintoutEntry()
        {
            return pr_addFiscalDccAnalysisEntry(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result finishPrintout()
        {
            // This call goes through the virtual method, so a derived override would run here.
            pr_Result result = this.addPrintoutEntry();
            // Any result other than pr_ok is returned as is, and pr_finishFiscalDccAnalysis is
            // then never called.
            if (result != pr_Result.pr_ok)
            {
                return result;
            }

            return pr_finishFiscalDccAnalysis(printoutCtx, EcrLib.ecrCtx);
        }
    }
}
