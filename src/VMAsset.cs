using UnityEngine;
using System;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityQuickSheet;
using Sirenix.OdinInspector;

namespace IXRANEX
{
	public interface IVMAsset
	{}
	public class VMAsset<TData>: VMScriptableObject, IVMAsset where TData: IBaseData
	{
		[SerializeField]
		public TData Data;

		public new void InitializeScriptableObject()
		{
			if (Data == null)
			{
				base.InitializeScriptableObject();
				return;
			}

			UpdateSerializationIDNumber();

			if (name.IsNullOrEmpty() || !name.Equals(Data.ID))
				name = Data.ID;
		}

		protected override bool IsVMSSOHierarchyHidden() { return true; }
	}
}
