/*
 * Orders nodes for one search slot by estimated cost, breaking ties by position x, then z, then y,
 * so sorted insertion and BinarySearch on the open list stay consistent. Zero is returned only for
 * the same node; different nodes with equal cost and position compare as -1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXRANEX.Pathfinding
{
	public class VMAStarNodeComparer<AstarNode, PathOutput> : IComparer<AstarNode>
		where AstarNode : VMAStarNode<AstarNode, PathOutput> 
		where PathOutput : class, VMIPathFindingOutput<AstarNode, PathOutput>
	{
		private int ThreadID;
	
		public VMAStarNodeComparer(int threadID)
		{
			this.ThreadID = threadID;
		}
		
		public int Compare(AstarNode x, AstarNode y)
		{
			float xCost = x.EstimatedCost[ThreadID], yCost = y.EstimatedCost[ThreadID];

			if (xCost > yCost)
			{
				return 1;
			}

			if (xCost < yCost)
			{
				return -1;
			}

			if (x == y)
			{
				return 0;
			}

			var xPosition = x.Position;
			var yPosition = y.Position;

			if (xPosition.x > yPosition.x)
			{
				return 1;
			}

			if (xPosition.x < yPosition.x)
			{
				return -1;
			}

			if (xPosition.z > yPosition.z)
			{
				return 1;
			}

			if (xPosition.z < yPosition.z)
			{
				return -1;
			}

			if (xPosition.y > yPosition.y)
			{
				return 1;
			}

			if (xPosition.y < yPosition.y)
			{
				return -1;
			}

			return -1;
		}
	}
}
