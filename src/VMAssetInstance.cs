using UnityEngine;
using System;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityQuickSheet;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using Zenject;

namespace IXRANEX
{
	public abstract class VMAssetInstance<TAsset, TData, TFinalClass> : VMScriptableObjectWithFactory<TFinalClass>
		where TAsset : VMAsset<TData>
		where TData : IBaseData
	{
		[field: SerializeField]
		public TAsset Asset { get; private set; }

		public virtual void Initialize(TAsset asset)
		{
			this.Asset = asset;
			this.name = Asset.Data.ID;
		}

		public string GetId() { return Asset.Data.ID; }

		[System.Runtime.Serialization.OnDeserialized]
		void HandleDeserialization(System.Runtime.Serialization.StreamingContext context)
		{
			if (Asset)
				return;
			throw new Exception();
		}
	}
}
