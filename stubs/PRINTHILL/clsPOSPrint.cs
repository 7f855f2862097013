// Stand-in for the PRINTHILL printer definitions (a device): only the printer kind one caller passes to
// PrintXP's DocumentPrinter.
namespace PRINTHILL
{
    public static class clsPOSPrint
    {
        public enum PRINTTYPE { USB }
    }
}
