/*
 * Reuses MonoBehaviour instances. Get takes one from Pool, or creates one from Prefab through the
 * injected factory when Pool is empty, and tracks it in Active. ReturnToPool and ClearActive move
 * instances back to Pool. Get does not activate what it returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace IXRANEX
{
	public class VMMonoBehaviourPool<T> where T : MonoBehaviour
	{
		private readonly List<T> Pool = new List<T>();
		private readonly List<T> Active = new List<T>();

		[Inject]
		private GenericMonoFactory Factory;

		private T Prefab;

		public VMMonoBehaviourPool() => Prefab = default;
		public VMMonoBehaviourPool(T prefab) => Prefab = prefab;

		public List<T> GetPoolList() { return Pool; }

		public void SetPrefab(T prefab)
		{
			Prefab = prefab;
			// A prefab that lives in a scene has a scene name, so it goes into the pool itself and
			// is deactivated; a prefab asset does not.
			if (!prefab.gameObject.scene.name.IsNullOrEmpty() && !Pool.Contains(Prefab))
			{
				Pool.Add(Prefab);
				Prefab.gameObject.TrySetActive(false);
			}
		}

		public T GetPrefab() { return Prefab; }

		public T Get(int index = -1) => Get(null, index);
		public T Get(Transform parent, int index = -1)
		{
			T obj;
			if (Pool.Count > 0)
			{
				// An index outside the pool falls back to the first pooled object.
				if (index >= 0 && index < Pool.Count)
				{
					obj = Pool[index];
					Pool.RemoveAt(index);
				}
				else
				{
					obj = Pool[0];
					Pool.RemoveAt(0);
				}
			}
			else
				obj = Factory.Create(Prefab, parent);
			Active.Add(obj);
			return obj;
		}

		public void ReturnToPool(T objectToReturn)
		{
			objectToReturn.gameObject.TrySetActive(false);
			Active.Remove(objectToReturn);
			// The Contains check keeps an object returned twice from appearing twice in Pool.
			if (!Pool.Contains(objectToReturn))
				Pool.Add(objectToReturn);
		}

		/// <summary>
		/// With deactivate false, the objects go back to Pool while they are still active.
		/// </summary>
		public void ClearActive(bool deactivate = true)
		{
			foreach (var obj in Active)
			{
				if (deactivate)
					obj.gameObject.TrySetActive(false);
				Pool.Add(obj);
			}
			Active.Clear();
		}

		public void DeactivateAllInPool()
		{
			foreach (var obj in Pool)
				obj.gameObject.TrySetActive(false);
		}
	}
}
