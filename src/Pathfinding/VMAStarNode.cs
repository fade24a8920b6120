/*
 * Base for graph nodes searched by the A* class: position, weight, up to eight neighbors with
 * their edge multipliers, and per-slot arrays. The per-slot arrays give each concurrent search its
 * own parent, costs and flags on the same node. Subclasses build the neighbors and decide
 * availability and ignore flags.
 */
using UnityEngine;

namespace IXRANEX.Pathfinding
{
    using System;
    
    [Serializable]
    public abstract class VMAStarNode<T, PathOutput> where T : VMAStarNode<T, PathOutput> where PathOutput : class, VMIPathFindingOutput<T, PathOutput>
	{
		public abstract Vector3 Position { get; }

		public static readonly int MaxNeighborsCount = 8;

		public T[] Parent { get; private set; }
		public float[] Cost { get; private set; }
		public float[] EstimatedCost { get; private set; }
		public float Weight { get; protected set; }
		
		public int NeighborsCount { get; private set; }

		public T[] Neighbors { get; private set; }
		public float[] NeighborsWeightMultipliers { get; private set; }

		public bool[] ToIgnore { get; private set; }
		public bool[] IsToConsider { get; private set; }
		public bool[] Checked { get; private set; }

		public abstract void SetNeighbors();

		public abstract void CheckForIgnore(T start, T goal, int thread, PathOutput outputData);

		public abstract bool IsAvailable(T start, T goal, int thread, PathOutput pathOutput);

		/// <summary>
		/// threads is the number of asynchronous slots; the extra entry serves slot 0, matching the
		/// search class's slot layout.
		/// </summary>
		protected VMAStarNode(int threads)
		{
			NeighborsCount = 0;
			
			Neighbors = new T[MaxNeighborsCount];
			NeighborsWeightMultipliers = new float[MaxNeighborsCount];
			
			var threadsCount = threads + 1;
			
			Parent = new T[threadsCount];
			Cost = new float[threadsCount];
			EstimatedCost = new float[threadsCount];
			ToIgnore = new bool[threadsCount];
			IsToConsider = new bool[threadsCount];
			Checked = new bool[threadsCount];
		}

		/// <summary>
		/// Resets one slot only, so searches on other slots using this node are not disturbed.
		/// </summary>
		public void ClearThreadData(int id)
		{
			Parent[id] = default(T);
			
			Cost[id] = 0;
			EstimatedCost[id] = 0;
			ToIgnore[id] = false;
			IsToConsider[id] = false;
			Checked[id] = false;
		}

		/// <summary>
		/// Only advances the count; NeighborsCount bounds every loop over the neighbor arrays,
		/// which hold MaxNeighborsCount entries.
		/// </summary>
		public void IncrementNeighbors()
		{
			NeighborsCount++;
		}

		public virtual void Dispose()
		{
			Parent = null;
			Cost = null;
			EstimatedCost = null;
			Neighbors = null;
			NeighborsWeightMultipliers = null;
			ToIgnore = null;
			IsToConsider = null;
			Checked = null;
		}
	}
}
