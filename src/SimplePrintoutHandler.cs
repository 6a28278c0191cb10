/*
 * Adds to PrintoutHandler one abstract preparePrintout step that each subclass implements.
 */
namespace EcrLibrary
{
    public abstract class SimplePrintoutHandler : PrintoutHandler
    {
        public abstract pr_Result preparePrintout();

        public SimplePrintoutHandler()
        {
        }
    }
}
