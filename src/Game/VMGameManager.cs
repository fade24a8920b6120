/*
 * Abstract scriptable-object root that drives game startup. Entering the main scene creates and
 * runs a start-game command, which calls back GameInitialize and then GameStart. Subclasses
 * register each manager's runtime state by type through PreInitializeManager, and the
 * serializable-roots lookup reads that table. Listeners added before their phase wait on an event
 * that fires once and is then cleared; listeners added afterwards run at once. Destroying the main
 * scene clears the runtime state and the pending initialization listeners.
 */
using System;
using System.Collections.Generic;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace IXRANEX.Game
{
	[CreateAssetMenu(fileName = "FILENAME", menuName = "MENUNAME", order = 0)]
	public abstract class VMGameManager : VMRoot, VMIGameManager, ISerializableRootsProvider
	{
		public abstract void PreInitialize();
        
		/// <summary>
		/// Keyed by runtime-state type; Dictionary.Add in PreInitializeManager throws if a type is
		/// registered twice before OnMainSceneDestoyed clears it.
		/// </summary>
		protected Dictionary<Type, VMSerializableScriptableObject> RuntimeStateByType = new Dictionary<Type, VMSerializableScriptableObject>();

		public event Action EventGameInitialized;
		public event Action EventAfterSceneLoaded;
		public event Action EventGameLateInitialized;
		public event Action EventGameStarted;

		private Commands.VMStartGameCommand StartGameCommand;
		[Inject(Optional = true)] private LoadingScreen.VMILoadingScreenManager LoadingScreenManager;
		[field:SerializeField] public string MainScene { get; private set; }
		[field:SerializeField] public List<string> GameScenes { get; private set; }

		protected bool GameInitialized;
		protected bool GameStarted;

		public void OnMainSceneInitialized()
		{
			Debug.Log("VMGameManager:OnMainSceneInitialized");

			// A new command is built only when none exists or the previous one has stopped; a
			// running command just receives the notification.
			if (StartGameCommand == null || !StartGameCommand.IsRunning)
			{
				RunStartGameCommand();
			}

			StartGameCommand.OnMainSceneInitialized();
		}

		protected abstract void InitializeManagers();

		public abstract void GameLateInitialize();

		protected virtual Commands.VMStartGameCommand CreateStartGameCommand()
		{
			return StartGameCommand = GenericFactory.Create<Commands.VMStartGameCommand>(this);
		}
        
		public void RunStartGameCommand()
		{
			StartGameCommand = CreateStartGameCommand();

			StartGameCommand.Run(GameInitialize, GameStart);
		}

		public void OnMainSceneDestoyed()
		{
			Debug.Log("VMGameManager:OnMainSceneDestoyed");

			GameInitialized = false;

			RuntimeStateByType.Clear();
			EventGameInitialized = null;
			EventGameLateInitialized = null;
		}

		/// <summary>
		/// Once initialization has run, the listener is called immediately and not stored.
		/// </summary>
		public void AddOnGameInitializedListener(Action listener)
		{
			if (GameInitialized)
			{
				listener();
				return;
			}

			EventGameInitialized += listener;
		}

		public void RemoveOnGameInitializedListener(Action listener)
		{
			EventGameInitialized -= listener;
		}

		/// <summary>
		/// Gated on GameInitialized as well, because late-initialized listeners fire inside the
		/// same GameInitialize call.
		/// </summary>
		public void AddOnGameLateInitializedListener(Action listener)
		{
			if (GameInitialized)
			{
				listener();
				return;
			}

			EventGameLateInitialized += listener;
		}

		public void RemoveOnGameLateInitializedListener(Action listener)
		{
			EventGameLateInitialized -= listener;
		}

		public void AddOnGameStartedListener(Action listener)
		{
			if (GameStarted)
			{
				listener();
				return;
			}

			EventGameStarted += listener;
		}

		public void RemoveOnGameStartedListener(Action listener)
		{
			EventGameStarted -= listener;
		}

		public void SceneLoaded()
		{
			EventAfterSceneLoaded?.Invoke();
		}

		public VMSerializableScriptableObject GetRoot(Type type)
		{
			return RuntimeStateByType.GetValueOrDefault(type);
		}

		public VMSerializableScriptableObject[] GetRoots()
		{
			// Returns a fresh array, so callers can change it without touching the dictionary.
			return new List<VMSerializableScriptableObject>(RuntimeStateByType.Values).ToArray();
		}

		protected void PreInitializeManager<TRuntimeState>(VMManagerWithState<TRuntimeState> manager)
			where TRuntimeState : VMSerializableScriptableObject
		{
			var runtimeState = manager.PreInitialize();
			RuntimeStateByType.Add(typeof(TRuntimeState), runtimeState);

			manager.SetParent(this);
		}

		private void GameInitialize()
		{
			Debug.Log("VMGameManager:GameInitialize");

			InitializeManagers();

			// Clearing the command lets the next OnMainSceneInitialized build a new one.
			StartGameCommand = null;

			// Each event is invoked once and then nulled; later listeners go through the
			// GameInitialized shortcut instead.
			EventGameInitialized?.Invoke();
			EventGameInitialized = null;

			EventGameLateInitialized?.Invoke();
			EventGameLateInitialized = null;
			
			GameInitialized = true;
		}

		public bool IsGameInitialized()
		{
			return GameInitialized;
		}

		public virtual void GameStart()
		{
			EventGameStarted?.Invoke();
			EventGameStarted = null;

			GameStarted = true;
		}

		public bool IsGameStarted()
		{
			return GameStarted;
		}

		public bool HasActiveLoadingScreen()
		{
			// False whenever no loading-screen manager was injected, since the injection is
			// optional.
			return LoadingScreenManager != null && LoadingScreenManager.IsActive;
		}
	}
}
