/*
 * HTTP client of the production server. SEND passes a request path, relative to the base URL in
 * the setting ServerURL, and returns the reply text without its trailing line break; an empty
 * data string is a GET, any other text is posted. The other members upload protocols, logs and
 * spectrograms, count fixture insertions and print labels through the same server.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace AutoTester3
{
    public class SendDataToServer
    {
        public SendDataToServer()
        {
        }

        public string SEND(string request, string data = "")
        {
            string url = new FindSettings().FindValueOf("ServerURL") + request;
            try
            {
                using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
                {
                    string reply = data == "" ? web.DownloadString(url) : web.UploadString(url, data);
                    return (reply ?? "").TrimEnd('\r', '\n');
                }
            }
            catch (Exception ex)
            {
                // Callers split and index the reply, so a failed request answers as an error reply.
                return "error;0;Chyba spojení se serverem: " + ex.Message;
            }
        }

        public void SENDPROTOCOLANDLOG(string serial, string kind, string text, bool error)
        {
            new SendProtocolToServer().SENDPROTOCOL("galsavel_vyroba/protokol.php?type=ulozit&druh=" + kind
                + "&vyrobni_cislo_dps=" + Uri.EscapeDataString(serial ?? "") + "&chyba=" + (error ? "1" : "0"), text ?? "");
        }

        public void CREATEPROTOCOLANDLOG(TextBox log, TextBox protocol)
        {
            log.Clear();
            protocol.Clear();
        }

        public void SERVICECOUNTERADD(string fixtureName)
        {
            new ServiceIntervalCounter().ADD(fixtureName);
        }

        public string SENDSPECTROGRAM(string serial, string kind, string data, double center, double span, double rbw, string mode)
        {
            return SEND("galsavel_vyroba/spektrogram.php?type=vyhodnotit&druh=" + kind + "&vyrobni_cislo_dps=" + Uri.EscapeDataString(serial ?? "")
                + "&stred=" + center.ToString(CultureInfo.InvariantCulture) + "&rozsah=" + span.ToString(CultureInfo.InvariantCulture)
                + "&rbw=" + rbw.ToString(CultureInfo.InvariantCulture) + "&rezim=" + mode, data ?? "");
        }

        public void Print(string title, string line1, string line2, string user, string date, string barcode, string barcodeText,
            string status, string copies, string printer)
        {
            new PrintLabelviamng().Print(title, line1, line2, user, date, barcode, barcodeText, status, copies, printer);
        }
    }
}
