/*
 * Animates a smoke shader on a UI graphic. Setup copies SmokeMaterial into an instance owned by
 * this component, puts it on the graphic and passes it the graphic's texture. Each Update then
 * moves a 0–1 progress by unscaled time and writes the curve-shaped value into that instance.
 * Restart, Stop, Pause and Unpause set the Active flag and the starting point, and Periodicity
 * makes progress bounce between two bounds.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace IXRANEX.Effects
{
	[ExecuteInEditMode]
	public class VMImageSmokeEffect : SerializedMonoBehaviour 
	{
		[SerializeField] private float Duration = 5;
		[SerializeField] private Material SmokeMaterial;
		[SerializeField] private MaskableGraphic TargetImage;
		[SerializeField] private Material TargetMaterial;

		[SerializeField] private bool Revert;
		private float CurrentTime;
		private float _Progress;
		/// <summary>
		/// Setting Progress clamps it to 0–1, keeps CurrentTime in step (0.4 with Duration 5 gives
		/// 2 seconds) and pushes ProgressCurve's value to the shader.
		/// </summary>
		private float Progress
		{
			get { return _Progress; }
			set 
			{ 
				_Progress = Mathf.Clamp(value, 0, 1); 
				CurrentTime = _Progress * Duration;

				if (TargetMaterial != null)
				{
					TargetMaterial.SetFloat(ProgressID, ProgressCurve.Evaluate(value));
				}
			}
		}

		[SerializeField] private bool Periodicity;
		[SerializeField] private Vector2 PeriodicityRange;
		private bool Reverting;
		[SerializeField] private AnimationCurve ProgressCurve;
		private bool Active;
		private static readonly int ProgressID = Shader.PropertyToID("Progress");
		private static readonly int ImageID = Shader.PropertyToID("Image");

		public void Restart()
		{
			ResetValues();
			Unpause();
		}

		public void Stop()
		{
			Pause();
			ResetValues();
		}

		private void ResetValues()
		{
			Progress = Revert ? 1 : 0;
			Reverting = Revert;
		}

		public void Unpause() { Active = true; }
		public void Pause() { Active = false; }

		void Update () 
		{
			if (!Active) { return; }

			if (Periodicity)
			{
				if (Reverting)
				{
					// With Periodicity, the direction flips at PeriodicityRange.x on the way down
					// and at .y on the way up. Without it, progress stops at 0 or 1 while Active
					// stays true.
					if (Progress <= PeriodicityRange.x)
					{
						Reverting = false;
					}
				}
				else
				{
					if (Progress >= PeriodicityRange.y)
					{
						Reverting = true;
					}
				}
			}

			// Unscaled time keeps the effect running when the time scale is zero. For example,
			// CurrentTime 2, Duration 5 and a step of 0.1 give progress 0.42, or 0.38 when
			// reverting.
			float deltaTime = Reverting ? -Time.unscaledDeltaTime : Time.unscaledDeltaTime;
			Progress = (CurrentTime + deltaTime) / Duration;
		}


		void OnEnable()
		{
			Setup();
		}

		private void Setup()
		{
			if (SmokeMaterial == null) { return; }

			if (TargetImage == null)
			{
                if (TargetMaterial != null)
                {
                    // DestroyImmediate is used because the component also runs in edit mode, where
                    // Destroy is not allowed.
                    DestroyImmediate(TargetMaterial);
                    TargetMaterial = null;
                }
				return;
			}

			if (TargetMaterial == null)
			{
				TargetMaterial = Instantiate(SmokeMaterial);
			}

			TargetImage.material = TargetMaterial;
			TargetMaterial.SetTexture(ImageID, TargetImage.mainTexture);
		}

		void OnDurationChanged()
		{
			// Keeps the elapsed time and rescales progress to the new Duration.
			Progress = CurrentTime / Duration;
		}


	}
}
