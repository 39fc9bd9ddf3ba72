public class RollingAverage {

	float[] samples;
	int count;
	int next;

	public RollingAverage(int samples) {
		this.samples = new float[samples];
	}

	// Mean of the last samples added (fewer while it fills up).
	public float average {
		get {
			float total = 0f;
			for (int i = 0; i < count; i++) {
				total += samples[i];
			}
			return count > 0 ? total / count : 0f;
		}
	}

	public void AddSample(float sample) {
		samples[next] = sample;
		next = (next + 1) % samples.Length;
		if (count < samples.Length) {
			count++;
		}
	}

	public void Reset() {
		count = 0;
		next = 0;
	}
}
