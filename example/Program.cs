using System;
using System.Drawing;
using System.Windows.Forms;
using Tag;
using Util;

// Shows a FastNavView over a made-up recording: six seconds of a tone whose loudness rises and
// falls three times. A click on the strip prints its chunk and moves the red mark and the yellow
// display window there.
static class Program {
    [STAThread]
    static void Main() {
        const int rate = 8000, window = 256, dispChunks = 20;
        short[] samples = new short[rate * 6];
        for (int i = 0; i < samples.Length; i++) {
            double loudness = 0.5 - 0.5 * Math.Cos(2 * Math.PI * 3 * i / samples.Length);
            samples[i] = (short)(30000 * loudness * Math.Sin(2 * Math.PI * 440 * i / rate));
        }
        VisualSpectrumView.VisualSpectrumView vsView = new VisualSpectrumView.VisualSpectrumView(new FftProc(samples, rate, window));
        vsView.TagList.AddLast(new BirdTagData(1.5));
        vsView.TagList.AddLast(new BirdTagData(4.0));
        vsView.PeriodSections.Add(new PeriodSection(0.5, 1.0));
        vsView.PeriodSectionShadows.Add(new PeriodSection(3.0, 1.5));

        FastNavView.FastNavView nav = new FastNavView.FastNavView { Dock = DockStyle.Fill, BackColor = Color.White };
        nav.SetData(vsView);
        nav.SetDispWindow(0, dispChunks);
        nav.CurrentChunk = 10;
        nav.ChunkClickedEvent += (sender, chunk) => {
            Console.WriteLine("chunk " + chunk);
            nav.CurrentChunk = chunk;
            nav.SetDispWindow(chunk, dispChunks);
        };

        Form form = new Form { Text = "FastNavView example", Width = 800, Height = 150 };
        form.Controls.Add(nav);
        Application.Run(form);
    }
}
