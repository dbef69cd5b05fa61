using System;
using System.IO.Ports;

namespace Instek_GPT
{
    class InstekGPT
    {
        SerialPort MySerialPort;
        private int BaudRate;
        private string PortName, DeviceName = "GPT-9803 ", TxData, RxData;
        private string[] RxDataS;

        //########################################################################################
        public InstekGPT(string PortName, int BaudRate)
        {
            //Create a new SerialPort object
            MySerialPort = new System.IO.Ports.SerialPort();

            this.BaudRate = BaudRate;
            this.PortName = PortName;
        }
        //----------------------------------------------------------------------------------------
        public bool Connect()
        {
            //Set the attributes of the SerialPort
            MySerialPort.PortName = PortName;
            MySerialPort.BaudRate = BaudRate;
            MySerialPort.Parity = Parity.None;
            MySerialPort.DataBits = 8;
            MySerialPort.StopBits = StopBits.One;
            MySerialPort.Handshake = Handshake.None;

            // Set Read/Write Timeout
            MySerialPort.ReadTimeout = 1000;
            MySerialPort.WriteTimeout = 1000;

            // Open a new connection
            try
            {
                MySerialPort.Open();
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
                return false;
            }


            // Check if the port is open
            if (MySerialPort.IsOpen)
            {
                // Send a command and parse the answer
                TxData = "*IDN?";
                
                try
                {
                    MySerialPort.WriteLine(TxData);
                }
                catch (Exception error)
                {
                    Console.WriteLine(error.Message);
                    return false;
                }
                
                // Retreive the answer
                try
                {
                    RxData = MySerialPort.ReadLine();
                }
                catch (Exception error)
                {
                    Console.WriteLine(error.Message);
                    return false;
                }

                // Parse the answer
                RxDataS = RxData.Split(new char[] { ','});

                // Verify if a proper hipot tester is connected
                if (RxDataS[0].CompareTo(DeviceName) == 0)
                {
                    Console.WriteLine("Connected to port '" + MySerialPort.PortName + "' successfully!");
                    Console.WriteLine("Device: " + RxData);
                    return (true);
                }

            }

            Console.WriteLine("Connection to port '" + MySerialPort.PortName + "' failed!");
            return (false);
        }
        //----------------------------------------------------------------------------------------
        public void SetParameters(string RTIM, string MODE, string VOLT, string CHIS, string TTIM, string FREQ)
        {
            //Only send the parameters if the port is open
            if (MySerialPort.IsOpen)
            {
                //Set ramp time
                TxData = "MANU:RTIM " + RTIM;
                MySerialPort.WriteLine(TxData);
                Console.WriteLine("RAMP TIME set to . . . " + RTIM + " s");

                //Set scan mode
                TxData = "MANU:EDIT:MODE " + MODE;
                MySerialPort.WriteLine(TxData);
                Console.WriteLine("MODE set to. . . . . . " + MODE);

                //Set voltage
                TxData = "MANU:ACW:VOLT " + VOLT;
                MySerialPort.WriteLine(TxData);
                Console.WriteLine("VOLTAGE set to . . . . " + VOLT + " kV");

                //Set on set
                TxData = "MANU:ACW:CHISet " + CHIS;
                MySerialPort.WriteLine(TxData);
                Console.WriteLine("HI SET set to. . . . . " + CHIS + " mA");

                //Set timer
                TxData = "MANU:ACW:TTIM " + TTIM;
                MySerialPort.WriteLine(TxData);
                Console.WriteLine("TEST TIME set to . . . " + TTIM + " s");
                
                //Set test frequency
                TxData = "MANU:ACW:FREQ " + FREQ;
                MySerialPort.WriteLine(TxData);
                Console.WriteLine("FREQUENCY set to . . . " + FREQ + " Hz");
            }
        }
        //----------------------------------------------------------------------------------------
        public bool StartTest(ref string Result)
        {
            //Start the test by sending the FUNC:TEST command
            Result = "";
            RxData = "";

            if (MySerialPort.IsOpen)
            {

                //Send the "start command"
                TxData = "FUNC:TEST ON";
                MySerialPort.WriteLine(TxData);

                
                TxData = "FUNC:TEST?";
                MySerialPort.WriteLine(TxData);

                //Verify the response
                try
                {
                    RxData = MySerialPort.ReadLine();
                }
                catch (Exception)
                {
                    Result = MySerialPort.ReadLine();
                    return false;
                }

                if (RxData.CompareTo("TEST ON\r") == 0)
                {
                    Console.WriteLine("Test was successfully started!");
                }
                else
                {
                    Result = MySerialPort.ReadLine();
                    return false;
                }

                do
                {
                    System.Threading.Thread.Sleep(500);
                    TxData = "MEAS?";
                    MySerialPort.WriteLine(TxData);
                    RxData = MySerialPort.ReadLine();
                    RxDataS = RxData.Split(new char[] { ',' });

                } while (RxDataS[1].CompareTo("TEST ") == 0);

                Result = RxData;

                if (RxDataS[1].CompareTo("PASS ") == 0)
                {
                    return (true);
                }
                else
                {
                    return (false);
                }

            }

            else
                return (false);
        }
        //----------------------------------------------------------------------------------------
        public bool Disconnect()
        {
            //Terminate the connection 
            if (MySerialPort.IsOpen)
            {
                MySerialPort.Close();
            }

            if (!MySerialPort.IsOpen)
                return (true);
            else
                return (false);
        }
    }
}
