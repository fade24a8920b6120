#if UNITY_EDITOR
using System;
using UnityEngine;

namespace IXRANEX
{
	/// <summary>
	/// Utility that has Start/Tick/Stop ticking events.
	/// </summary>
	public class VMEditorTimer
	{
		public event Action<float> Ticked;

		private DateTime startDate;
		private DateTime endDate;
		private float duration;


		public void Start(float duration)
		{
			this.duration = duration;
			startDate = DateTime.UtcNow;
			endDate = startDate.AddSeconds(duration);
			UnityEditor.EditorApplication.update -= Tick;
			UnityEditor.EditorApplication.update += Tick;
		}

		public void Stop()
		{
			UnityEditor.EditorApplication.update -= Tick;
		}

		private void Tick()
		{
			var timeLeft = (float)(endDate - DateTime.UtcNow).TotalSeconds;
			var progress = Mathf.Clamp01(1 - (timeLeft / duration));
			Ticked?.Invoke(progress);

			if (progress >= 1f)
				Stop();
		}
	}
}
#endif
