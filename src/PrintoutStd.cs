/*
 * Two internal handlers for the standard short reports. Like the fiscal handlers, each passes its
 * inherited printout context and the shared EcrLib.ecrCtx to one native prepare function and
 * returns that pr_Result.
 */
using System;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    internal class ShortSummaryPrintout : SimplePrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_prepareShortSummary(IntPtr printoutCtx, IntPtr ecrCtx);

        public ShortSummaryPrintout()
            : base()
        {
        }

        /// <summary>
        /// The inherited getNumberOfLines and getNextLine read the context that this call fills.
        /// </summary>
        public override pr_Result preparePrintout()
        {
            return pr_prepareShortSummary(printoutCtx, EcrLib.ecrCtx);
        }
    }

    internal class ShortTransactionAnalysisPrintout : SimplePrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_prepareShortTransactionAnalysis(IntPtr printoutCtx, IntPtr ecrCtx);

        public ShortTransactionAnalysisPrintout()
            : base()
        {
        }

        public override pr_Result preparePrintout()
        {
            return pr_prepareShortTransactionAnalysis(printoutCtx, EcrLib.ecrCtx);
        }
    }
}
