/*
 * Checks VMImageSmokeEffect by loading it from JSON with a two-second duration and a progress
 * curve. After each half-second frame, it reads the Progress shader value on the target image's
 * material.
 */
using IXRANEX.Effects;
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests
{
    [Collection("Unity")]
    public class VMImageSmokeEffectTests : VisualManagementRig
    {
        private static readonly int ProgressId = Shader.PropertyToID("Progress");
        private readonly Material Smoke = new Material();
        private UnityEngine.UI.Image Target;

        /// <summary>
        /// A curve from (0,0) to (1,1) with slopes 0 and 2 gives progress = t²; slopes of 1 and 1
        /// give progress = t.
        /// </summary>
        private VMImageSmokeEffect Effect(string more, float startSlope, float endSlope) => Load<VMImageSmokeEffect>("{" + more + "\"Duration\":2,\"SmokeMaterial\":" + Ref(Smoke)
            + ",\"TargetImage\":" + Ref(Target = Graphic()) + ",\"ProgressCurve\":" + JsonUtility.ToJson(new AnimationCurve(new Keyframe(0f, 0f, startSlope, startSlope), new Keyframe(1f, 1f, endSlope, endSlope))) + "}");

        private void Frames(params float[] expected)
        {
            foreach (float value in expected)
            {
                Host.PlayFrame(0.5f);
                Assert.Equal(value, Target.material.GetFloat(ProgressId), 5);
                // The shared Smoke material must keep Progress at 0, so the values are expected on
                // the image's own material.
                Assert.Equal(0f, Smoke.GetFloat(ProgressId));
            }
        }

        [Fact]
        public void RestartRunsCurveOverDurationOnUnscaledTimeAndTurnsBackPeriodically()
        {
            VMImageSmokeEffect effect = Effect("", 0f, 2f);
            Time.timeScale = 0f;
            effect.Restart();
            // With time scale 0, t = 0.25 and 0.5 give 0.0625 and 0.25, so the effect runs on
            // unscaled time.
            Frames(0.0625f, 0.25f);
            effect.Pause();
            Frames(0.25f);
            effect.Unpause();
            Frames(0.5625f, 1f, 1f);
            effect.Stop();
            Frames(0f);

            effect = Effect("\"Revert\":true,\"Periodicity\":true,\"PeriodicityRange\":{\"x\":0.25,\"y\":0.75},", 1f, 1f);
            effect.Restart();
            // Reverted, progress falls from 0.75 to 0.25 and then turns back at each end of the
            // 0.25–0.75 range.
            Frames(0.75f, 0.5f, 0.25f, 0.5f, 0.75f, 0.5f);
        }
    }
}
