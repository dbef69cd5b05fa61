/*
 * Each method sends one request through the shared SendDataToServer instance, passing an empty
 * second argument and the fixture name as the kazeta value. ADD and NULL change the server counter
 * and report success from the reply. Both count readers send the same query and read different
 * fields of its semicolon-separated reply.
 */
using System;
using System.Windows.Forms;
using System.Net;
using static System.Net.WebRequestMethods;

namespace AutoTester3 {
    class ServiceIntervalCounter {

        private SendDataToServer SERVER = new SendDataToServer();
        
        public ServiceIntervalCounter() {
            
        }
        ~ServiceIntervalCounter() {
           
        }

        public bool ADD (string FixtureName) {
            string RESPONSE = SERVER.SEND("galsavel_vyroba/fixtury_info.php?type=pocet_vlozeni_dps&action=pridat&kazeta=" + FixtureName, "");
            // A reply containing OK anywhere counts as success, and any other reply returns false.
            if (RESPONSE.Contains("OK")) {
                return true;
            }
            else {
                return false;
            }
        }

        public bool NULL (string FixtureName) {
            string RESPONSE = SERVER.SEND("galsavel_vyroba/fixtury_info.php?type=pocet_vlozeni_dps&action=vynulovat&kazeta=" + FixtureName, "");
            if (RESPONSE.Contains("OK")) {
                return true;
            }
            else {
                return false;
            }
        }

        public int GETACTUALCOUNT (string FixtureName) {
            string RESPONSE = SERVER.SEND("galsavel_vyroba/fixtury_info.php?type=pocet_vlozeni_dps&action=aktualni_pocty&kazeta=" + FixtureName , "");
            // For a reply a;120;35, splitting on semicolons gives a, 120 and 35, so field 2 is 35.
            string[] DATA = RESPONSE.Split(new string[] {";", ";"}, StringSplitOptions.None);
            // Throws if the reply has fewer than three fields or the field is not a number.
            return Convert.ToInt32(DATA[2]);
        }

        public int GETTOTALCOUNT (string FixtureName) {
            string RESPONSE = SERVER.SEND("galsavel_vyroba/fixtury_info.php?type=pocet_vlozeni_dps&action=aktualni_pocty&kazeta=" + FixtureName , "");
            string[] DATA = RESPONSE.Split(new string[] {";", ";"}, StringSplitOptions.None);
            // Field 1 of that reply, so 120 in the same example.
            return Convert.ToInt32(DATA[1]);
        }
    }
}
