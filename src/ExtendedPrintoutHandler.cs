/*
 * Declares the start, add-entry and finish steps that extended printout handlers implement.
 */
namespace EcrLibrary
{
    public abstract class ExtendedPrintoutHandler : PrintoutHandler
    {
        public abstract pr_Result startPrintout();
        public abstract pr_Result addPrintoutEntry();
        public abstract pr_Result finishPrintout();
    }
}
