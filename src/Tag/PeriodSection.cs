/*
 * A start and a length in seconds, both fixed by the constructor; nothing here checks that the
 * duration is positive or that the span lies within the recording.
 */
namespace Tag {
    // A span of the recording, in seconds.
    public class PeriodSection {
        private double m_startTimeSecond;
        private double m_durationSecond;

        public PeriodSection(double startTimeSecond, double durationSecond) {
            m_startTimeSecond = startTimeSecond;
            m_durationSecond = durationSecond;
        }

        public double StartTimeSecond {
            get {
                return m_startTimeSecond;
            }
        }

        public double DurationSecond {
            get {
                return m_durationSecond;
            }
        }
    }
}
