/*
 * Links the main scene's lifecycle to the injected game manager. Start reports scene entry. Late
 * initialization runs one frame after enabling, or, while a loading screen is active, once the
 * game has initialized.
 */
using System.Collections;
using UnityEngine;
using Zenject;

namespace IXRANEX.Game
{
	public class VMGameController : MonoBehaviour
	{
		[Inject] private VMIGameManager GameManager;

		private void Start()
		{
			GameManager.OnMainSceneInitialized();

			if (GameManager.HasActiveLoadingScreen())
			{
				GameManager.AddOnGameInitializedListener(GameManager.GameLateInitialize);
			}
		}

		private void OnEnable()
		{
			if (GameManager.HasActiveLoadingScreen())
			{
				return;
			}

			StartCoroutine(LateInitialize());
		}

		private void OnDestroy()
		{
			GameManager.OnMainSceneDestoyed();
		}

		private void OnApplicationQuit()
		{
		}

		private IEnumerator LateInitialize()
		{
			// Unity runs Start after OnEnable, so waiting a frame lets Start notify the manager
			// before late initialization.
			yield return null;

			GameManager.GameLateInitialize();
		}
	}
}
