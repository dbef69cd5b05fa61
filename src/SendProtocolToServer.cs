/*
 * Uploads a protocol by passing the request path and the protocol text to SendDataToServer, then
 * turns the reply into an accepted or rejected flag.
 */
using System;
using System.Windows.Forms;
using System.Net;
using static System.Net.WebRequestMethods;

namespace AutoTester3 {
    class SendProtocolToServer {

        private SendDataToServer SERVER = new SendDataToServer();
        
        public SendProtocolToServer() {
            
        }
        ~SendProtocolToServer() {
           
        }
        public bool SENDPROTOCOL (string request, string protocol) {
            string RESPONSE = SERVER.SEND(request, protocol);
            // Any reply containing OK anywhere, even inside other text, counts as accepted.
            if (RESPONSE.Contains("OK")) {
                return true;
            }
            else {
                return false;
            }
        }
    }
}
