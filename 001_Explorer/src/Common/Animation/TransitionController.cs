using Common.Time;

namespace Common.Animation
{
	/// <summary>
	/// Blends from one value to another; t runs from 0 to 1.
	/// </summary>
	public delegate T TransitionFunction<T>(T from, T to, float t);

	/// <summary>
	/// Holds a value that can move to a new one over time. TransitionTo(value, rate) covers the
	/// distance in 1/rate seconds of frame time, advanced by Update. Each easeLevel applies a
	/// smoothstep to the blend fraction once more (0 is linear).
	/// </summary>
	public class TransitionController<T>
	{
		private T _value;
		private T _from;
		private T _to;
		private float _fraction;
		private float _rate;
		private bool _isTransitioning;
		private TransitionFunction<T> _function;

		public int easeLevel = 0;

		public TransitionController(T value, TransitionFunction<T> function)
		{
			_value = value;
			_function = function;
		}

		public bool isTransitioning { get { return _isTransitioning; } }

		public T GetValue()
		{
			return _value;
		}

		/// <summary>
		/// Jumps to value and ends any running transition.
		/// </summary>
		public void Set(T value)
		{
			_value = value;
			_isTransitioning = false;
		}

		public void TransitionTo(T value, float rate)
		{
			_from = _value;
			_to = value;
			_rate = rate;
			_fraction = 0f;
			_isTransitioning = true;
		}

		/// <summary>
		/// Advances a running transition; at its end the value is exactly the target.
		/// </summary>
		public void Update()
		{
			if (!_isTransitioning)
			{
				return;
			}
			_fraction += DeltaTimeManager.dt * _rate;
			if (_fraction >= 1f)
			{
				_value = _to;
				_isTransitioning = false;
				return;
			}
			float t = _fraction;
			for (int i = 0; i < easeLevel; i++)
			{
				t = t * t * (3f - 2f * t);
			}
			_value = _function(_from, _to, t);
		}
	}
}
