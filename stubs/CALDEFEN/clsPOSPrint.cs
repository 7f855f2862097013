// Stand-in for the printer definitions library CALDEFEN (a device): clsPOSPrint is the printer on a
// shared (\\server\printer) port, printing like every PrintXP POSPrinter to the port's spool file;
// PRINTTYPE names the printer and display models and kinds the callers pass.
namespace CALDEFEN
{
    public class clsPOSPrint : PrintXP.POSPrinter.POSPrinter
    {
        public enum PRINTTYPE { MD200, MD210, MD300, MD306, ET, USB, USBPORT, LPT, COM, PRINTER, PRINTERONLY, KITCHEN, PCUBE, LINE, RECEIPT, Posprint }

        public clsPOSPrint(string port, PRINTTYPE type, string language) : base(port) { }
    }
}
