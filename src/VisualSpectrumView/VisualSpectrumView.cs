using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tag;
using Util;

namespace VisualSpectrumView {
    // Carries a recording's FFT data and its annotations to the views that show them. The tag
    // list and both section collections start empty, never null.
    public class VisualSpectrumView {
        private FftProc m_fftProcessor;
        private LinkedList<BirdTag> m_tagList = new LinkedList<BirdTag>();
        private Collection<PeriodSection> m_periodSections = new Collection<PeriodSection>();
        private Collection<PeriodSection> m_periodSectionShadows = new Collection<PeriodSection>();

        public VisualSpectrumView(FftProc fftProcessor) {
            m_fftProcessor = fftProcessor;
        }

        public FftProc FftProcessor {
            get {
                return m_fftProcessor;
            }
        }

        public LinkedList<BirdTag> TagList {
            get {
                return m_tagList;
            }
        }

        public Collection<PeriodSection> PeriodSections {
            get {
                return m_periodSections;
            }
        }

        public Collection<PeriodSection> PeriodSectionShadows {
            get {
                return m_periodSectionShadows;
            }
        }
    }
}
