/*
 * Prints one label. Labels are printed by the production server, so the label goes there in one
 * request:
 *   SEND("vyrobni_cisla/tisk_stitku_fixtura.php?type=stitek&typ_tiskarny=<printer, URL-escaped>", data)
 * where data holds the 10 arguments as 10 lines joined by "\r\n" (title, text line 1, text line 2,
 * operator, date, barcode value, barcode text, status, copies, printer), a line break inside an
 * argument turned into a space. SendDataToServer.Print hands its labels on to this class.
 */
using System;

namespace AutoTester3
{
    public class PrintLabelviamng
    {
        public void Print(string title, string line1, string line2, string user, string date, string barcode, string barcodeText, string status, string copies, string printer)
        {
            string[] lines = { title, line1, line2, user, date, barcode, barcodeText, status, copies, printer };
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = (lines[i] ?? "").Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
            }
            new SendDataToServer().SEND("vyrobni_cisla/tisk_stitku_fixtura.php?type=stitek&typ_tiskarny=" + Uri.EscapeDataString(lines[9]), string.Join("\r\n", lines));
        }
    }
}
