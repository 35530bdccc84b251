namespace Tag {
    // A mark set on a recording; the strip takes each one for a BirdTagData, which carries its time.
    public abstract class BirdTag {
    }

    public class BirdTagData : BirdTag {
        private double m_timeSecond;

        public BirdTagData(double timeSecond) {
            m_timeSecond = timeSecond;
        }

        // Seconds from the recording's start.
        public double TimeSecond {
            get {
                return m_timeSecond;
            }
        }
    }
}
