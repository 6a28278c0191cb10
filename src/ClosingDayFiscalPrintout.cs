/*
 * Drives a fiscal closing-day printout through three native calls. Each call takes the inherited
 * printoutCtx and the shared EcrLib.ecrCtx and returns the native pr_Result unchanged.
 * finishPrintout adds no entry of its own, so the caller decides how many times addPrintoutEntry
 * runs between start and finish.
 */
using System;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    using printoutCtx = System.IntPtr;
    using ecrCtx = System.IntPtr;

    class ClosingDayFiscalPrintout : ExtendedPrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_startFiscalClosingDay(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_addFiscalClosingDayTransaction(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_finishFiscalClosingDay(printoutCtx printoutCtx, ecrCtx ecrCtx);

        public override pr_Result startPrintout()
        {
            // Nothing here checks the result; the caller must stop the sequence when this is not
            // pr_ok.
            return pr_startFiscalClosingDay(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result addPrintoutEntry()
        {
            return pr_addFiscalClosingDayTransaction(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result finishPrintout()
        {
            return pr_finishFiscalClosingDay(printoutCtx, EcrLib.ecrCtx);
        }
    }
}
