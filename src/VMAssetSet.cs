/*
 * Keeps a list of typed assets built from a data set, plus one default asset taken out of that
 * list. RefreshDataSetWithAssets reloads the data set through TryLoad and stops with an error if
 * the set is missing or fails to load. On success, Generate passes the loaded DataArray and a path
 * function to VMAssetUtils.CreateAssets, and GetDefaultAsset then moves the first asset whose ID
 * contains DefaultAssetTupleKey from Assets into DefaultAsset.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using UnityQuickSheet;
using System.Collections.Generic;
using System.Linq;

namespace IXRANEX
{
	public abstract class VMAbstractAssetSet : SerializedScriptableObject
	{
		public abstract List<IVMAsset> GetUntypedAssets();
		public abstract void SetAssetSet(List<object> assets);
		public abstract string GetWorksheetName();
	}

	public class VMAssetSet<TAsset, TDataSet, TData> : VMAbstractAssetSet
		where TAsset : VMAsset<TData>
		where TDataSet : IBaseDataSet<TData>
		where TData : IBaseData
	{
		/// <summary>
		/// An asset is the default when its ID contains this text anywhere, so an ID such as
		/// "ItemDefaultAssetTuple" matches.
		/// </summary>
		private const string DefaultAssetTupleKey = "DefaultAssetTuple";

		[SerializeField]
		private TAsset DefaultAsset;

		[SerializeField]
		private TDataSet DataSet;

		[SerializeField]
		private List<TAsset> Assets;

		[SerializeField]
		private string AssetPath;

		public TData DefaultAssetTuple { get { return DefaultAsset != null ? DefaultAsset.Data : default; } }

		public List<TAsset> GetAssets() { return Assets; }
		public override List<IVMAsset> GetUntypedAssets() { return Assets.Cast<IVMAsset>().ToList(); }
		/// <summary>
		/// The as cast gives null for an entry that is not a TAsset, so the new list has the same
		/// count as the input, with null slots for those entries.
		/// </summary>
		public override void SetAssetSet(List<object> assets)
		{
			Assets = new List<TAsset>();
			foreach (object asset in assets)
				Assets.Add(asset as TAsset);
			return;
		}

		public override string GetWorksheetName() { return DataSet.GetWorksheetName(); }

		/// <summary>
		/// Matches IDs exactly and returns null when none match.
		/// </summary>
		public TAsset GetCategory(string id) { return Assets.FirstOrDefault(asset => asset.Data.ID == id); }

		public TDataSet Data { get { return DataSet; } }

		public virtual bool RefreshDataSetWithAssets(System.Func<TData, string> getPath = null, TData defaultTuple = default, bool isAdditive = false)
		{
			string desctiptionOfDataSet = DataSet != null ? DataSet.ToString() : typeof(TDataSet).Name;
			if(DataSet == null)
			{
				Debug.LogError("VMAssetSet.RefreshDataSetWithAssets: " + desctiptionOfDataSet + " is null");
				return false;
			}
			// With isAdditive, the current DataArray contents go to TryLoad as an array; otherwise
			// that argument is null.
			if (DataSet.TryLoad(defaultTuple, isAdditive ? DataSet.DataArray.ToArray() : null))
			{
				Generate(getPath);
				// Runs after Generate so that a freshly created default asset is also moved out of
				// Assets.
				GetDefaultAsset(Assets);
			}
			else
			{
				Debug.LogError("VMAssetSet.RefreshDataSetWithAssets: Couldn't reload " + desctiptionOfDataSet);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Takes only the first match, removes it from the list and marks this object dirty; with
		/// no match, DefaultAsset keeps its earlier value.
		/// </summary>
		private void GetDefaultAsset(List<TAsset> assets)
		{
			for (int i = 0; i < assets.Count; i++)
			{
				var asset = assets[i];
				if (asset.Data.ID.Contains(DefaultAssetTupleKey))
				{
					DefaultAsset = asset;
					assets.RemoveAt(i);
					this.SetDirty();
					return;
				}
			}
		}

		private void Generate(System.Func<TData, string> getPath = null)
		{
			// Assets is passed by ref, so the call can replace the list; with no getPath, the
			// local GetPath is used.
			VMAssetUtils.CreateAssets(ref Assets, DataSet.DataArray, getPath != null ? getPath : GetPath, this);
		}

		/// <summary>
		/// With AssetPath "Assets/SO" and ID "Sword", this gives "Assets/SO/Sword.asset".
		/// </summary>
		private string GetPath(TData data) { return AssetPath + "/" + data.ID + ".asset"; }
	}
}
