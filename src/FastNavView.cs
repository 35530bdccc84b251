/*
 * Draws a condensed strip of a whole recording: each chunk's spectrum bins are averaged into one
 * byte and drawn as a vertical line centred on the midline, scaled between the smallest and
 * largest average. SetData must be called first. It takes the FFT data, tags and period sections
 * from a spectrum view and precomputes the averages. The bars, the display window, period sections
 * and tags are painted into a cached bitmap, which is rebuilt only when ConfigChanged is set, for
 * example on resize or SetDispWindow. The red position mark is drawn directly on every paint, and
 * a click maps x back to a chunk id and raises ChunkClickedEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Tag;
using Util;
using VisualSpectrumView;

namespace FastNavView {
    public class FastNavView : UserControl 
    {
        /// <summary>
        /// The int is the chunk index under the click, derived from the pixel x coordinate.
        /// </summary>
        public delegate void ChunkClickedEventHandler(object sender, int currentChunkId);
        public event ChunkClickedEventHandler ChunkClickedEvent;

        private FftProc m_fft;
        /// <summary>
        /// When true, the next paint rebuilds the cached bitmap; it starts true so the first paint
        /// builds it.
        /// </summary>
        private bool m_changed = true;
        /// <summary>
        /// Control width divided by total chunks, recomputed on each paint; 400 px over 800 chunks
        /// gives 0.5.
        /// </summary>
        private double m_pixelsPerChunk;
        /// <summary>
        /// Pixels per chunk times SampleRate / Window; 0.5 * 44100 / 1024 gives about 21.5 pixels
        /// per second.
        /// </summary>
        private double m_pixelsPerSecond;
        private Bitmap m_bitmap;
        private Pen m_pos_pen = new Pen(new SolidBrush(Color.Red));
        private Pen m_tag_pen;
        private int m_current_chunk;
        private byte m_maxAvgDb;
        /// <summary>
        /// The minimum starts at the top of the byte range so the first average replaces it.
        /// </summary>
        private byte m_minAvgDb = 255;
        private int m_windowStartChunkId;
        private int m_windowChunks;
        private Brush m_dispWindow_brush;
        private Pen m_dispWindow_pen;
        private LinkedList<BirdTag> m_tagList;
        private Collection<PeriodSection> m_periodSections;
        private Collection<PeriodSection> m_periodSectionShadows;
        private SolidBrush m_inPeriodSectionBrush = new SolidBrush(Color.FromArgb(50, Color.Red));
        private SolidBrush m_inPeriodSectionShadowBrush = new SolidBrush(Color.FromArgb(50, Color.Blue));
        private byte[] m_chunks;
        private IContainer components;

        public FastNavView() {
            InitializeComponent();
            m_tag_pen = new Pen(new SolidBrush(Color.Yellow));
            m_dispWindow_brush = new SolidBrush(Color.FromArgb(100, Color.Yellow));
            m_dispWindow_pen   = new Pen(m_dispWindow_brush);
            this.Resize += FastNavView_Resize;
            this.MouseClick += FastNavView_MouseClick;
        }

        void FastNavView_MouseClick(object sender, MouseEventArgs e)
        {
            if (m_fft != null) {
                // With 0.5 pixels per chunk, a click at x = 100 yields chunk 200.
                int chunkId = (int)(e.X / m_pixelsPerChunk);
                ChunkClickedEventHandler handler = ChunkClickedEvent;
                if (handler != null) {
                    handler(this, chunkId);
                }
            }
        }

        public bool ConfigChanged {
            // Setting this also invalidates the whole control so the new state is painted.
            set {
                m_changed = value;
                Invalidate();
            }
        }

        public void SetDispWindow(int startChunkId, int dispChunks)
        {
            m_windowStartChunkId = startChunkId;
            m_windowChunks = dispChunks;
            ConfigChanged = true;
        }

        public int CurrentChunk {
            get {
                return m_current_chunk;
            }
            set {
                int oldChunk = m_current_chunk;
                m_current_chunk = value;
                // Negative values are clamped to 0; there is no upper clamp.
                if (m_current_chunk < 0) {
                    m_current_chunk = 0;
                }

                // Only 3-pixel-wide strips around the old and new mark positions are repainted,
                // and the cached bitmap fills them back in.
                int x = (int)(oldChunk * m_pixelsPerChunk);
                Invalidate(new Rectangle(x - 1, 0, 3, this.Height));
                x = (int)(m_current_chunk * m_pixelsPerChunk);
                Invalidate(new Rectangle(x - 1, 0, 3, this.Height));
            }
        }

        private void FastNavView_Resize(object sender, EventArgs e) {
            ConfigChanged = true;
        }

        public void SetData(VisualSpectrumView.VisualSpectrumView vsView) {
            m_fft = vsView.FftProcessor;
            m_tagList = vsView.TagList;
            m_periodSections = vsView.PeriodSections;
            m_periodSectionShadows = vsView.PeriodSectionShadows;
            // One averaged byte per chunk, sized before ProcessFftData fills it.
            m_chunks = new byte[m_fft.TotalChunks];
            ProcessFftData();
            m_windowStartChunkId = 0;
            m_windowChunks = 0;
            ConfigChanged = true;
        }

        private void ProcessFftData() {
            m_minAvgDb = 255;
            m_maxAvgDb = 0;
            for (int i = 0; i < m_fft.TotalChunks; i++) {
                int db = 0;
                byte[] values = m_fft.DataArray[i];
                // Only the first Window / 2 bins of each chunk are summed.
                int bins = m_fft.Window / 2;
                for (int j = 0; j < bins; j++) {
                    db += values[j];
                }
                // Integer division; 512 bins summing to 5120 give 10, and the result fits a byte
                // because each bin is a byte.
                byte avgDb = (byte)(db / bins);
                m_chunks[i] = avgDb;
                if (avgDb < m_minAvgDb) {
                    m_minAvgDb = avgDb;
                }
                if (avgDb > m_maxAvgDb) {
                    m_maxAvgDb = avgDb;
                }
            }
        }

        private void ReCalculate() {
            if (m_fft == null) {
                return;
            }
            m_pixelsPerChunk = this.Width / (double)m_fft.TotalChunks;
            m_pixelsPerSecond = m_pixelsPerChunk * m_fft.SampleRate / m_fft.Window;
        }

        private void DrawBackgroundImage(PaintEventArgs e) {
            if (m_fft == null) {
                return;
            }
            // Equal minimum and maximum would leave no range to scale by, and the division below
            // would be by zero, so nothing is drawn.
            if (m_maxAvgDb <= m_minAvgDb) {
                return;
            }
            if (m_bitmap == null || m_changed) {
                if (m_bitmap != null) {
                    m_bitmap.Dispose();
                }
                m_bitmap = new Bitmap(this.Width, this.Height);
                Graphics g = Graphics.FromImage(m_bitmap);
                SolidBrush back_brush = new SolidBrush(this.BackColor);
                g.FillRectangle(back_brush, 0, 0, m_bitmap.Width, m_bitmap.Height);
                back_brush.Dispose();
                Pen line_pen = new Pen(Color.Black);
                g.DrawLine(line_pen, 0, this.Height / 2, this.Width, this.Height / 2);
                // Remembers the last chunk drawn so each chunk gets at most one line even when
                // several pixels map to it.
                int current_chunk = -1;
                for (int i = 0; i < this.Width; i++) {
                    int j = (int)(i / m_pixelsPerChunk);
                    if (j != current_chunk && j >= 0 && j < m_fft.TotalChunks) {
                        // With height 100, minimum 10 and maximum 60, an average of 35 gives 50,
                        // inverted to 50, drawn from y 25 to 75. An average of 60 ends as a
                        // zero-length line at the midline, and 10 spans the full height.
                        int height = this.Height * (m_chunks[j] - m_minAvgDb) / (m_maxAvgDb - m_minAvgDb);
                        height = this.Height - height;
                        g.DrawLine(line_pen, i, (this.Height - height) / 2, i, (this.Height - height) / 2 + height);
                        current_chunk = j;
                    }
                }
                line_pen.Dispose();

                // The display window is laid over the bars in translucent yellow, using the same
                // chunk-to-pixel scale.
                Rectangle dispWindow_rec = new Rectangle((int)(m_windowStartChunkId * m_pixelsPerChunk), 0, 
                    (int)(m_windowChunks * m_pixelsPerChunk), this.Height);
                g.FillRectangle(m_dispWindow_brush, dispWindow_rec);

                DrawPeriodSection(g);
                DrawTags(g);
                g.Dispose();

                m_changed = false;
            }
            if (m_bitmap != null) {
                // Copies only the clipped region of the cache, so partial invalidations stay
                // cheap.
                e.Graphics.DrawImage(m_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            }
        }

        private void DrawPosMark(PaintEventArgs e) {
            int x = (int)(m_current_chunk * m_pixelsPerChunk);
            e.Graphics.DrawLine(m_pos_pen, x, 0, x, this.Height);
        }

        private void DrawTags(Graphics g) {
            if (m_tagList == null) {
                return;
            }
            foreach (BirdTagData birdTagData in m_tagList) {
                // Tags are placed by their time in seconds, so this depends on pixels per second
                // rather than pixels per chunk.
                int x = (int)(birdTagData.TimeSecond * m_pixelsPerSecond);
                g.DrawEllipse(m_tag_pen, x - 1, (this.Height / 2) - 3, 2, 6);
                g.DrawLine(m_tag_pen, x, (this.Height / 2) - 2, x, (this.Height / 2) + 2);
            }
        }

        private void DrawPeriodSection(Graphics g) {
            // Sections are filled in translucent red inset 3 px, and shadows in translucent blue
            // inset 6 px, so overlaps stay distinguishable.
            foreach (PeriodSection ps in m_periodSections) {
                int x = (int)(ps.StartTimeSecond * m_pixelsPerSecond);
                int w = (int)(ps.DurationSecond * m_pixelsPerSecond);
                g.FillRectangle(m_inPeriodSectionBrush, x, 3, w, Height - 6);
            }

            foreach (PeriodSection ps in m_periodSectionShadows) {
                int x = (int)(ps.StartTimeSecond * m_pixelsPerSecond);
                int w = (int)(ps.DurationSecond * m_pixelsPerSecond);
                g.FillRectangle(m_inPeriodSectionShadowBrush, x, 6, w, Height - 12);
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            // The base is cleared with ForeColor, while the bitmap itself is filled with
            // BackColor.
            e.Graphics.Clear(ForeColor);
            if (m_fft != null) {
                // The scale is recomputed before drawing so a size change is picked up even when
                // the cached bitmap is not rebuilt.
                ReCalculate();
                DrawBackgroundImage(e);
                DrawPosMark(e);
            }
            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            SuspendLayout();
            // 
            // FastNavView
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            BackColor = SystemColors.ActiveCaption;
            Name = "FastNavView";
            Size = new Size(236, 97);
            ResumeLayout(false);
        }
    }
}
