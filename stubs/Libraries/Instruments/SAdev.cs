/*
 * Stands in for sadev.SAdev, the driver of the SA44A spectrum analyser, which can't be had here: a plain
 * analyser that keeps its configuration (measured band, resolution bandwidth) and computes every reading from
 * what it "receives". That comes from the file sadev.txt in the working folder, read at each measurement, so
 * the operator (or the board's stand-in) sets what the board under test is sending:
 *   noise;-100                        noise floor in dBm
 *   channel;867950000;25000           the radio channel the station measures: centre and bandwidth in Hz
 *   carrier;867950000;-10;10000       a signal: frequency Hz, level dBm, occupied bandwidth Hz (any number)
 * A signal keeps its level over its occupied bandwidth and falls 60 dB per occupied bandwidth (at least one
 * RBW) beyond it. Like the SA44A, it tunes up to 4.4 GHz: a configuration reaching beyond fails (returns false).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace sadev
{
    public class SAdev
    {
        private const string StateFile = "sadev.txt";
        private const double MaxFrequency = 4.4e9;
        private double start, stop, rbw;
        private bool connected;

        public bool Connect() => connected = true;

        public string DevInfo() => "SA44A (stand-in, state " + Path.GetFullPath(StateFile) + ")";

        // overview of the channel's surroundings, where the stations look for the board's carrier
        public bool SAConfig()
        {
            double fc = Channel(Air()).fc;
            return Band(fc - 10e6, fc + 10e6, 10e3);
        }

        public void SAConfig1chBW() => ChannelBand(1);
        public void SAConfig2chBW() => ChannelBand(2);
        public void SAConfig5chBW() => ChannelBand(5);
        public void SAConfigEmissionHB() => Band(1e9, 4e9, 100e3);
        public void SAConfigEmissionLB() => Band(30e6, 1e9, 100e3);

        public void Close() => connected = false;

        public bool Spektrum(ref float[] spectrogram, double center, double span, double rbw)
        {
            if (!connected || span <= 0 || rbw <= 0)
                return false;
            spectrogram = Trace(Air(), center - span / 2, center + span / 2, rbw);
            return true;
        }

        public void saGetMax(ref float freq, ref float ampl) => Max(Air(), start, stop, ref freq, ref ampl);

        public void saGetMaxEmissionHB(ref float freq, ref float level) => Max(Air(), start, stop, ref freq, ref level);
        public void saGetMaxEmissionLB(ref float freq, ref float level) => Max(Air(), start, stop, ref freq, ref level);

        public void saGetMax1ChBW(ref float loFreq, ref float loLevel, ref float cFreq, ref float cLevel, ref float hiFreq, ref float hiLevel)
            => ChannelMax(Air(), ref loFreq, ref loLevel, ref cFreq, ref cLevel, ref hiFreq, ref hiLevel);
        public void saGetMax2ChBW(ref float loFreq, ref float loLevel, ref float cFreq, ref float cLevel, ref float hiFreq, ref float hiLevel)
            => ChannelMax(Air(), ref loFreq, ref loLevel, ref cFreq, ref cLevel, ref hiFreq, ref hiLevel);

        public void saGetMax5ChBW(ref float loFreq, ref float loLevel, ref float cFreq, ref float cLevel, ref float hiFreq, ref float hiLevel, ref float[] spectrogram)
        {
            string[] air = Air();
            ChannelMax(air, ref loFreq, ref loLevel, ref cFreq, ref cLevel, ref hiFreq, ref hiLevel);
            spectrogram = Trace(air, start, stop, rbw);
        }

        private bool Band(double from, double to, double resolution)
        {
            start = from; stop = to; rbw = resolution;
            return connected && to <= MaxFrequency;
        }

        // the channel in the middle and, on either side, the n-th neighbouring channel
        private void ChannelBand(int n)
        {
            var (fc, bw) = Channel(Air());
            Band(fc - (n + 0.5) * bw, fc + (n + 0.5) * bw, bw / 100);
        }

        private void ChannelMax(string[] air, ref float loFreq, ref float loLevel, ref float cFreq, ref float cLevel, ref float hiFreq, ref float hiLevel)
        {
            var (fc, bw) = Channel(air);
            Max(air, start, start + bw, ref loFreq, ref loLevel);
            Max(air, fc - bw / 2, fc + bw / 2, ref cFreq, ref cLevel);
            Max(air, stop - bw, stop, ref hiFreq, ref hiLevel);
        }

        // the strongest reading in [from, to]: a signal's nearest point in the band, or the noise floor
        private void Max(string[] air, double from, double to, ref float freq, ref float level)
        {
            double noise = Noise(air, out var carriers);
            double bestF = (from + to) / 2, best = noise;
            foreach (var c in carriers)
            {
                double f = Math.Min(Math.Max(c[0], from), to);
                double l = Level(c, f, rbw);
                if (l > best) { best = l; bestF = f; }
            }
            freq = (float)bestF;
            level = (float)best;
        }

        private static float[] Trace(string[] air, double from, double to, double resolution)
        {
            double noise = Noise(air, out var carriers);
            int n = (int)Math.Round((to - from) / resolution) + 1;
            var trace = new float[n];
            for (int i = 0; i < n; i++)
            {
                double level = noise;
                foreach (var c in carriers)
                    level = Math.Max(level, Level(c, from + i * resolution, resolution));
                trace[i] = (float)level;
            }
            return trace;
        }

        private static double Level(double[] carrier, double f, double resolution)
        {
            double width = Math.Max(carrier[2], resolution);
            double beyond = Math.Max(0, Math.Abs(f - carrier[0]) - resolution / 2 - carrier[2] / 2);
            return carrier[1] - 60 * beyond / width;
        }

        private static (double fc, double bw) Channel(string[] air)
        {
            var ch = State(air, "channel").FirstOrDefault(c => c.Length > 1);
            return ch == null ? (867.95e6, 25e3) : (ch[0], ch[1]);
        }

        private static double Noise(string[] air, out List<double[]> carriers)
        {
            carriers = State(air, "carrier").Where(c => c.Length >= 2).Select(c => new[] { c[0], c[1], c.Length > 2 ? c[2] : 0 }).ToList();
            return State(air, "noise").FirstOrDefault()?[0] ?? -100;
        }

        // what the board is sending: the lines of sadev.txt, read once per measurement
        private static string[] Air() => File.Exists(StateFile) ? File.ReadAllLines(StateFile) : new string[0];

        private static IEnumerable<double[]> State(string[] air, string key)
        {
            foreach (var line in air)
            {
                var parts = line.Split(';');
                if (parts.Length > 1 && parts[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    yield return parts.Skip(1).Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
            }
        }
    }
}
