/*
 * Keeps a fixed-size ring of the latest samples and averages only the filled slots, giving 0
 * before the first sample.
 */
namespace Utils {
    public class RunningAverage {
        readonly float[] _samples;
        int _idx;
        int _count;

        public RunningAverage(int numSamples) {
            _samples = new float[numSamples];
            _idx = 0;
        }

        public float Average {
            get {
                if (_count == 0) return 0;

                float result = 0;
                for (int i = 0; i < _count; i++) {
                    result += _samples[i];
                }

                return result / _count;
            }
        }

        public void AddSample(float val) {
            _samples[_idx] = val;
            if (_count < _samples.Length) _count++;
            // The index wraps to zero and overwrites the oldest sample; with three slots, adding
            // 1, 2, 3, 4 leaves 4, 2, 3 and an average of 3.
            if (++_idx == _samples.Length) {
                _idx = 0;
            }
        }
    }
}
