/*
 * Runs the non-fiscal closing-day printout as start, any number of added transactions, then
 * finish, each step being one native call on the inherited printoutCtx and the shared
 * EcrLib.ecrCtx. Results are passed straight back, and finishPrintout adds no entry of its own.
 */
using System;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    using printoutCtx = System.IntPtr;
    using ecrCtx = System.IntPtr;

    class ClosingDayPrintout : ExtendedPrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_startClosingDay(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_addClosingDayTransaction(printoutCtx printoutCtx, ecrCtx ecrCtx);

        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_finishClosingDay(printoutCtx printoutCtx, ecrCtx ecrCtx);

        public override pr_Result startPrintout()
        {
            // The caller should stop the sequence if this returns anything but pr_ok.
            return pr_startClosingDay(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result addPrintoutEntry()
        {
            return pr_addClosingDayTransaction(printoutCtx, EcrLib.ecrCtx);
        }

        public override pr_Result finishPrintout()
        {
            return pr_finishClosingDay(printoutCtx, EcrLib.ecrCtx);
        }
    }
}
