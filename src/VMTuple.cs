/*
 * Mutable pair and triple holders; only the pair's items carry field: SerializeField, so Unity
 * serializes their backing fields.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace IXRANEX
{
	[Serializable]
	public class VMTuple<T1, T2>
	{
		public VMTuple(T1 t1, T2 t2)
		{
			Item1 = t1;
			Item2 = t2;
		}

		[field: SerializeField]
		public T1 Item1 { get; set; }

		[field: SerializeField]
		public T2 Item2 { get; set; }
	}

	[Serializable]
	public class VMTuple<T1, T2, T3>
	{
		public VMTuple(T1 t1, T2 t2, T3 t3)
		{
			Item1 = t1;
			Item2 = t2;
			Item3 = t3;
		}

		public T1 Item1 { get; set; }

		public T2 Item2 { get; set; }

		public T3 Item3 { get; set; }
	}
}
