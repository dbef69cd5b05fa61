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
        public void Print(string label1, string label2, string label3, string label4, string label5, string label6, string label7, string label8, string label9, string printer)
        {
            string[] lines = { label1, label2, label3, label4, label5, label6, label7, label8, label9, printer };
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = (lines[i] ?? "").Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
            }
            new SendDataToServer().SEND("vyrobni_cisla/tisk_stitku_fixtura.php?type=stitek&typ_tiskarny=" + Uri.EscapeDataString(lines[9]), string.Join("\r\n", lines));
        }
    }
}
