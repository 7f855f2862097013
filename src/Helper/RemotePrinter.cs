/*
 * Sends prepared rows to a printer through DocumentPrinter, addressed either by a configured port
 * name or by a printer name. Each call opens a printer, passes data and cnt to PrintData, disposes
 * the printer, and wraps any failure in PrintFailedException.
 */
using PrintXP.POSPrinter;
using POPsAPI.Exceptions;
using ZENMETOR.Util;
using System;
using System.Collections.Generic;
using static Models.Enum.Enums;

namespace POPsAPI.Helper
{
    public static class RemotePrinter
    {
        #region Print Customized Doc.
        public static void PrintByPortName(string portName, List<string[]> data, int cnt, Models.Enum.PrintSizeEnum printSize)
        {
            try
            {
                // clsConfig.GetPORT turns the port name into the target given to DocumentPrinter,
                // and both methods use the USB port type.
                using (var dp = new DocumentPrinter(string.Format("{0}", clsConfig.GetPORT(portName)), CALDEFEN.clsPOSPrint.PRINTTYPE.USBPORT, PrintSizeEnumToString(printSize)))
                {
                    dp.PrintData(data, cnt);
                }
            }
            catch (Exception e)
            {
                throw new PrintFailedException("Cannot print", e);
            }
        }

        public static void Print(string printerName, List<string[]> data, int cnt, Models.Enum.PrintSizeEnum printSize)
        {
            try
            {
                using (var dp = new DocumentPrinter(string.Format("{0}", printerName), CALDEFEN.clsPOSPrint.PRINTTYPE.USBPORT, PrintSizeEnumToString(printSize)))
                {
                    dp.PrintData(data, cnt);
                }
            }
            catch (Exception e)
            {
                throw new PrintFailedException("Cannot print", e);
            }
        }

        /// <summary>
        /// Both kitchen sizes map to "K00", and Default or any unlisted value gives an empty
        /// string.
        /// </summary>
        private static string PrintSizeEnumToString(Models.Enum.PrintSizeEnum printSize)
        {
            switch (printSize)
            {
                case Models.Enum.PrintSizeEnum.Default:
                    return "";
                case Models.Enum.PrintSizeEnum.Kitchen_3:
                    return "K00";
                case Models.Enum.PrintSizeEnum.Bill_3:
                    return "B00";
                case Models.Enum.PrintSizeEnum.Kitchen_2:
                    return "K00";
                default:
                    return "";
            }
        }
        #endregion
    }
}
