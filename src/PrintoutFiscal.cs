/*
 * Two internal handlers for fiscal reports. Each inherits a native printout context from
 * PrintoutHandler. In preparePrintout it passes that context and the shared EcrLib.ecrCtx to its
 * own native prepare function, and returns the pr_Result unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace EcrLibrary
{
    internal class ShortSummaryFiscalPrintout : SimplePrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_prepareFiscalShortSummary(IntPtr printoutCtx, IntPtr ecrCtx);

        public ShortSummaryFiscalPrintout()
            : base()
        {
        }

        /// <summary>
        /// Lines are read afterwards from this same context through the inherited getNumberOfLines
        /// and getNextLine.
        /// </summary>
        public override pr_Result preparePrintout()
        {
            return pr_prepareFiscalShortSummary(printoutCtx, EcrLib.ecrCtx);
        }
    }

    internal class ShortTransactionAnalysisFiscalPrintout : SimplePrintoutHandler
    {
        [DllImport("libeService_integration.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern pr_Result pr_prepareFiscalShortTransactionAnalysis(IntPtr printoutCtx, IntPtr ecrCtx);

        public ShortTransactionAnalysisFiscalPrintout()
            : base()
        {
        }

        /// <summary>
        /// Follows the short summary handler's pattern and differs only in which native function
        /// fills the context.
        /// </summary>
        public override pr_Result preparePrintout()
        {
            return pr_prepareFiscalShortTransactionAnalysis(printoutCtx, EcrLib.ecrCtx);
        }
    }
}
