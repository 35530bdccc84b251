/*
 * Checks FftProc's dB levels directly, then the drawn strip's bars, display-window tint, red
 * position mark, yellow tag mark, section and shadow tints, click-to-chunk mapping and redraw
 * after resize. Every pixel position follows from 2 pixels a chunk: chunk c starts at x = 2c, and
 * a time of t seconds is chunk 100t. Tone and QuietThenLoud build recordings whose loudness in
 * each chunk is known exactly.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Tag;
using Util;
using Xunit;

// Each test goes the way a program joins the control: samples -> FftProc -> VisualSpectrumView
// -> FastNavView.SetData, then reads the pixels of the drawn strip. 64-sample chunks at 6400 Hz
// make 100 chunks a second; 100 chunks on a 200 pixel strip make 2 pixels a chunk.
public class FastNavViewTests {
    /// <summary>
    /// Bin 8 of a 64-point FFT at 6400 Hz is 8 * 6400 / 64 = 800 Hz, so each chunk holds exactly
    /// eight cycles and the tone lands in that one bin.
    /// </summary>
    const int Window = 64, Rate = 6400, Bin = 8;

    /// <summary>
    /// Exists only to reach the protected OnMouseClick; ClickAt sends one left click at row 5.
    /// </summary>
    class NavView : FastNavView.FastNavView {
        public void ClickAt(int x) {
            OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0));
        }
    }

    // A tone at bin Bin's frequency, with one amplitude per chunk.
    static short[] Tone(params double[] amps) {
        short[] s = new short[amps.Length * Window];
        for (int i = 0; i < s.Length; i++) {
            s[i] = (short)(amps[i / Window] * Math.Sin(2 * Math.PI * Bin * i / Window));
        }
        return s;
    }

    // 50 silent chunks, then 50 loud ones.
    static short[] QuietThenLoud() {
        // On the 200 pixel strip, x 0 to 99 covers the silent half and x 100 to 199 the loud one.
        return Tone(Enumerable.Range(0, 100).Select(i => i < 50 ? 0.0 : 30000).ToArray());
    }

    static VisualSpectrumView.VisualSpectrumView Recording(short[] samples) {
        return new VisualSpectrumView.VisualSpectrumView(new FftProc(samples, Rate, Window));
    }

    static NavView View(VisualSpectrumView.VisualSpectrumView vs) {
        NavView v = new NavView { Width = 200, Height = 40 };
        v.SetData(vs);
        return v;
    }

    static Bitmap Draw(Control c) {
        Bitmap b = new Bitmap(c.Width, c.Height);
        c.DrawToBitmap(b, new Rectangle(0, 0, c.Width, c.Height));
        return b;
    }

    static int Argb(Bitmap b, int x, int y) {
        return b.GetPixel(x, y).ToArgb();
    }

    // Counts the black (bar) pixels of column x.
    static int Bar(Bitmap b, int x) {
        return Enumerable.Range(0, b.Height).Count(y => Argb(b, x, y) == Color.Black.ToArgb());
    }

    [Fact]
    public void FftProcGivesEachChunkItsBinLevelsInDbBelowFullScale() {
        // An amplitude of 32767 is about 0.0003 dB below full scale, which the byte cast turns
        // into 0.
        short[] s = Tone(32767, 0);
        // The added 32 samples fill only half a window, so they make no third chunk.
        Array.Resize(ref s, s.Length + Window / 2);
        FftProc fft = new FftProc(s, Rate, Window);
        Assert.Equal(2, fft.TotalChunks);
        Assert.Equal(0, fft.DataArray[0][Bin]);
        // The other bins get only rounding noise, so their level is above 0.
        Assert.All(fft.DataArray[0].Where((v, k) => k != Bin), v => Assert.True(v > 0));
        // Silence gives magnitude 0, so Log10 gives negative infinity and dbBelow is positive
        // infinity, which is clamped to 255.
        Assert.All(fft.DataArray[1], v => Assert.Equal(255, v));
    }

    [Fact]
    public void BarsAreTallerOverLouderChunksAndAFlatRecordingDrawsNoOverview() {
        Bitmap b = Draw(View(Recording(QuietThenLoud())));
        // Column 60 is chunk 30, which is silent, and holds one black pixel; column 160 is chunk
        // 80, which is loud, and is black in all 40 rows.
        Assert.Equal(1, Bar(b, 60));
        Assert.Equal(40, Bar(b, 160));
        // Every chunk here is equally loud, and with ForeColor white the test expects no black
        // pixel in column 160.
        NavView flat = View(Recording(Tone(Enumerable.Repeat(30000.0, 100).ToArray())));
        flat.ForeColor = Color.White;
        Assert.Equal(0, Bar(Draw(flat), 160));
    }

    [Fact]
    public void DisplayWindowTintsItsChunks() {
        NavView v = View(Recording(QuietThenLoud()));
        int back = v.BackColor.ToArgb();
        // Chunks 10 to 19 cover x 20 to 39; the checks take both inner edges and the pixel just
        // outside each.
        v.SetDispWindow(10, 10);
        Bitmap b = Draw(v);
        Assert.NotEqual(back, Argb(b, 20, 0));
        Assert.NotEqual(back, Argb(b, 39, 0));
        Assert.Equal(back, Argb(b, 19, 0));
        Assert.Equal(back, Argb(b, 40, 0));
    }

    [Fact]
    public void PositionMarkIsDrawnAtTheCurrentChunk() {
        NavView v = View(Recording(QuietThenLoud()));
        v.CurrentChunk = 30;
        Bitmap b = Draw(v);
        // Chunk 30 starts at x 60.
        Assert.Equal(Color.Red.ToArgb(), Argb(b, 60, 0));
        Assert.NotEqual(Color.Red.ToArgb(), Argb(b, 0, 0));
        // A negative chunk reads back as 0.
        v.CurrentChunk = -5;
        Assert.Equal(0, v.CurrentChunk);
    }

    [Fact]
    public void ClickRaisesTheChunkUnderItOnlyOnceThereIsData() {
        int? clicked = null;
        NavView empty = new NavView();
        empty.ChunkClickedEvent += (sender, chunk) => clicked = chunk;
        // Before SetData, a click raises no event.
        empty.ClickAt(10);
        Assert.Null(clicked);
        NavView v = View(Recording(QuietThenLoud()));
        v.ChunkClickedEvent += (sender, chunk) => clicked = chunk;
        Draw(v);
        // x 61 at 2 pixels a chunk is chunk 30.
        v.ClickAt(61);
        Assert.Equal(30, clicked);
    }

    [Fact]
    public void TagMarkIsDrawnAtItsTime() {
        VisualSpectrumView.VisualSpectrumView vs = Recording(QuietThenLoud());
        vs.TagList.AddLast(new BirdTagData(0.3));
        Bitmap b = Draw(View(vs));
        // 0.3 s is chunk 30, which is x 60; x 70 is chunk 35, which lies clear of the mark.
        Assert.Equal(Color.Yellow.ToArgb(), Argb(b, 60, 19));
        Assert.NotEqual(Color.Yellow.ToArgb(), Argb(b, 70, 19));
    }

    [Fact]
    public void PeriodSectionAndShadowTintTheirSpansInTheirOwnColours() {
        VisualSpectrumView.VisualSpectrumView vs = Recording(QuietThenLoud());
        // The section runs from 0.1 to 0.2 s, x 20 to 40, and is sampled at x 30; the shadow runs
        // from 0.3 to 0.4 s, x 60 to 80, and is sampled at x 70; x 50 lies in neither.
        vs.PeriodSections.Add(new PeriodSection(0.1, 0.1));
        vs.PeriodSectionShadows.Add(new PeriodSection(0.3, 0.1));
        NavView v = View(vs);
        Bitmap b = Draw(v);
        Color back = v.BackColor, section = b.GetPixel(30, 10), shadow = b.GetPixel(70, 10);
        // The section tint is redder and less blue than the back colour; the shadow tint adds blue
        // and keeps the same red.
        Assert.True(section.R > back.R && section.B < back.B);
        Assert.True(shadow.B > back.B && shadow.R == back.R);
        Assert.Equal(back.ToArgb(), Argb(b, 50, 10));
    }

    [Fact]
    public void ResizeDrawsTheStripAgainAtTheNewWidth() {
        NavView v = View(Recording(QuietThenLoud()));
        Draw(v);
        v.Width = 400;
        Bitmap b = Draw(v);
        // At 400 pixels a chunk takes 4 pixels, so x 160 is silent chunk 40 and x 396 is loud
        // chunk 99.
        Assert.Equal(1, Bar(b, 160));
        Assert.Equal(40, Bar(b, 396));
    }
}
