/*
 * Stands in for the library RIGOL.RIGOL_DP8xx: the RIGOL DP8xx power-supply driver over LAN, written from the
 * stations' calls. It sends the supply's SCPI commands through scpioverlan.LANSCPI. Faults (no connection,
 * no answer) go to the onError callback given to Connect, if any; GetIDN then gives "" and CH1_ReadPower
 * leaves its argument as it was.
 */
using System;
using System.Globalization;
using scpioverlan;

namespace RIGOL
{
    public class RIGOL_DP8xx
    {
        private readonly LANSCPI scpi = new LANSCPI();
        private Action<string> onError;

        public void Connect(string ip, int port, Action<string> onError)
        {
            this.onError = onError;
            Do(() => scpi.Connect(ip, port));
        }

        public void GetIDN(out string idn)
        {
            idn = Query("*IDN?");
        }

        public void CH1_SetVoltage(double volts) => Send(":SOUR1:VOLT " + Num(volts));
        public void CH2_SetVoltage(double volts) => Send(":SOUR2:VOLT " + Num(volts));
        public void CH1_SetCurrent(double amps) => Send(":SOUR1:CURR " + Num(amps));
        public void CH2_SetCurrent(double amps) => Send(":SOUR2:CURR " + Num(amps));
        public void CH1_Set_ON() => Send(":OUTP CH1,ON");
        public void CH1_Set_OFF() => Send(":OUTP CH1,OFF");
        public void CH2_Set_ON() => Send(":OUTP CH2,ON");
        public void CH2_Set_OFF() => Send(":OUTP CH2,OFF");
        public void Beep() => Send(":SYST:BEEP:IMM");
        public void Unlock() => Send(":SYST:LOC");
        public void Close() => scpi.Close();

        public void CH1_ReadPower(ref double watts)
        {
            string reply = Query(":MEAS:POWE? CH1");
            if (double.TryParse(reply, NumberStyles.Float, CultureInfo.InvariantCulture, out double w))
                watts = w;
            else if (reply != "")
                onError?.Invoke("RIGOL DP8xx: neplatná odpověď na měření výkonu: " + reply);
        }

        private static string Num(double value) => value.ToString(CultureInfo.InvariantCulture);

        private void Send(string cmd) => Do(() => scpi.writeLine(cmd));

        private string Query(string cmd)
        {
            string reply = "";
            if (Do(() => { scpi.writeLine(cmd); reply = scpi.readLine(); }) && reply == "")
                onError?.Invoke("RIGOL DP8xx: zdroj neodpovídá na " + cmd);
            return reply;
        }

        private bool Do(Action action)
        {
            try { action(); return true; }
            catch (Exception ex) { onError?.Invoke("RIGOL DP8xx: " + ex.Message); return false; }
        }
    }
}
