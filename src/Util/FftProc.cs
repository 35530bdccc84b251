using System;

namespace Util {
    // Cuts a recording's mono 16-bit PCM samples into whole chunks of Window samples (a power of
    // two) and keeps, for each chunk, the Window/2 bin magnitudes of its FFT as the level in dB
    // below full scale: 0 for a full-scale sine, larger for quieter, 255 and more stored as 255
    // (silence).
    // Samples that do not fill a last window make no chunk.
    public class FftProc {
        private byte[][] m_dataArray;
        private int m_window;
        private int m_sampleRate;

        public FftProc(short[] samples, int sampleRate, int window) {
            m_window = window;
            m_sampleRate = sampleRate;
            m_dataArray = new byte[samples.Length / window][];
            for (int i = 0; i < m_dataArray.Length; i++) {
                m_dataArray[i] = Transform(samples, i * window);
            }
        }

        public int TotalChunks {
            get {
                return m_dataArray.Length;
            }
        }

        public byte[][] DataArray {
            get {
                return m_dataArray;
            }
        }

        public int Window {
            get {
                return m_window;
            }
        }

        public int SampleRate {
            get {
                return m_sampleRate;
            }
        }

        private byte[] Transform(short[] samples, int offset) {
            int n = m_window;
            double[] re = new double[n];
            double[] im = new double[n];
            // Copies the chunk in bit-reversed order, j counting i with its bits reversed.
            for (int i = 0, j = 0; i < n; i++) {
                re[j] = samples[offset + i];
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) {
                    j ^= bit;
                }
                j |= bit;
            }
            // Iterative radix-2 butterflies, len being the size of the transforms being merged.
            for (int len = 2; len <= n; len <<= 1) {
                for (int k = 0; k < len / 2; k++) {
                    double wr = Math.Cos(-2 * Math.PI * k / len);
                    double wi = Math.Sin(-2 * Math.PI * k / len);
                    for (int a = k; a < n; a += len) {
                        int b = a + len / 2;
                        double tr = re[b] * wr - im[b] * wi;
                        double ti = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - tr;
                        im[b] = im[a] - ti;
                        re[a] += tr;
                        im[a] += ti;
                    }
                }
            }
            // A full-scale sine at a bin's frequency gives that bin a magnitude of 32768 * n / 2.
            byte[] values = new byte[n / 2];
            for (int k = 0; k < n / 2; k++) {
                double magnitude = Math.Sqrt(re[k] * re[k] + im[k] * im[k]);
                double dbBelow = -20 * Math.Log10(magnitude / (32768.0 * n / 2));
                values[k] = (byte)Math.Max(0, Math.Min(255, dbBelow));
            }
            return values;
        }
    }
}
