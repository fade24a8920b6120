using UnityEngine;
using Zenject;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using System;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityQuickSheet;
using Object = UnityEngine.Object;

namespace IXRANEX
{
	public interface VMIRefreshableAsset
	{
	}

	public class VMAssetManager<TAsset, TDataArray, TData> : VMSerializableScriptableObject, VMIRefreshableAsset
		where TAsset : VMAsset<TData>
		where TDataArray : ScriptableObject, IBaseDataSet<TData>
		where TData : IBaseData, new()
	{
		[SerializeField]
		private TDataArray DataArray;

		[SerializeField]
		protected List<TAsset> Assets = new List<TAsset>();

		[SerializeField]
		private string AssetPath = "Assets/SO/";

		private void ClearAssets() => Assets.Clear();

		virtual protected void OnAfterRefreshAssets() { }

		private string GetPath(TData data) { return AssetPath + "/" + typeof(TAsset).Name + data.ID + ".asset"; }
	}
}
