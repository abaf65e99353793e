/*
 * Smooths a light's flicker by averaging the last few random intensities. Each frame it draws a
 * value between the minimum and maximum intensity and sets the light to the running mean of the
 * queued samples. Start must create the queue before Update runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Objects
{
	public class LightFlicker : MonoBehaviour
	{
		[SerializeField] private Light _light;
		[SerializeField] private float _minIntensity;
		[SerializeField] private float _maxIntensity = 1f;
		[SerializeField, Range(1, 50)] private int _smoothing = 5;
		
		private Queue<float> _smoothQueue;
		private float _lastSum;
		
		private void Start() {
			_smoothQueue = new Queue<float>(_smoothing);
			if(_light != null){
				_light.renderMode = LightRenderMode.ForceVertex;
			}
		}

		private void Update() {
			if(_light == null){
				return;
			}
			
			// Trims the window to one below _smoothing before adding the new sample. The sum is
			// kept by adding and subtracting, not recomputed. Example: with _smoothing 3 and
			// samples 0.2, 0.5, 0.8 (sum 1.5), the next frame drops 0.2 and adds the new value.
			while (_smoothQueue.Count >= _smoothing) {
				_lastSum -= _smoothQueue.Dequeue();
			}
        
			float newPerlin = Random.Range(_minIntensity, _maxIntensity);
			_smoothQueue.Enqueue(newPerlin);
			_lastSum += newPerlin;

			_light.intensity = _lastSum / _smoothQueue.Count;
		}
	}
}
