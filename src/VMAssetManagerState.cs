using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine.SceneManagement;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityQuickSheet;
using Zenject;

namespace IXRANEX
{
	public abstract class VMAssetManagerWithState<TAsset, TDataArray, TData, TRuntimeState> : VMAssetManager<TAsset, TDataArray, TData>
		where TAsset : VMAsset<TData>
		where TDataArray : ScriptableObject, IBaseDataSet<TData>
		where TData : IBaseData, new()
		where TRuntimeState : VMSerializableScriptableObject
	{
		protected TRuntimeState RuntimeState;

		[Inject]
		protected VMSerializableScriptableObject.VMGenericFactory Factory;

		public TRuntimeState PreInitialize()
		{
			RuntimeState = Factory.Create<TRuntimeState>(this);
			return RuntimeState;
		}
	}

	public abstract class VMManagerWithState<TRuntimeState> : VMSerializableScriptableObject
		where TRuntimeState : VMSerializableScriptableObject
	{
		protected TRuntimeState RuntimeState;

		[Inject]
		protected VMSerializableScriptableObject.VMGenericFactory Factory;

		public TRuntimeState PreInitialize()
		{
			RuntimeState = Factory.Create<TRuntimeState>(this);
			return RuntimeState;
		}

		public TRuntimeState GetState() { return RuntimeState; }
	}

	public abstract class VMSerializableManagerWithState<TRuntimeState> : VMSerializableScriptableObject
		where TRuntimeState : VMSerializableScriptableObject
	{
		protected TRuntimeState RuntimeState;

		public TRuntimeState PreInitialize()
		{
			RuntimeState = GenericFactory.Create<TRuntimeState>(this);
			return RuntimeState;
		}
	}

	public class VMAssetManagerState<TAssetInstance, TAsset, TData> : SerializedScriptableObject
		where TAssetInstance : VMAssetInstance<TAsset, TData, TAssetInstance>
		where TAsset : VMAsset<TData>
		where TData : IBaseData
	{
		[SerializeField]
		public Dictionary<string, TAssetInstance> AssetInstanceById = new Dictionary<string, TAssetInstance>();
	}
}
