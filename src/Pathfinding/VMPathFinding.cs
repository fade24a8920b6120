/*
 * Declares the path-check modes, the states a path calculation can be in, and the interface a path
 * request implements to carry its result. That result holds the A* nodes, a list of costs, a path
 * value, a final cost multiplier, a ready callback, destruction flags and the index of the thread
 * that calculated it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using Debug = UnityEngine.Debug;

namespace IXRANEX.Pathfinding
{
    public enum EPathCheckType
    {
        Default,
        Walls,
        Roads,
        RoadsWithoutTileGroundCheck
    }
    
    public enum EPathState
    {
        Unknown,
        Calculating,
        Exists,
        NotExisting,
        Interrupted
    }
    
    /// <summary>
    /// The generic constraints tie the node type and the output type to each other. PathOutput must
    /// be a class implementing this interface for itself, so OnPathReady receives the concrete
    /// output type.
    /// </summary>
    public interface VMIPathFindingOutput<AstarNode, PathOutput>
        where AstarNode : VMAStarNode<AstarNode, PathOutput>
        where PathOutput : class, VMIPathFindingOutput<AstarNode, PathOutput>
    {
        public bool IsHighPriority { get; }
        public List<AstarNode> AStarNodes { get; set; }
        public List<float> PathCosts { get; set; }
        public float PathValue { get; set; }
        public float FinalCostMultiplier { get; set; }
        public EPathCheckType PathCheckType { get; set; }
        public System.Action<PathOutput> OnPathReady { get; }
        public System.Action OnDestroyed { get; set; }
        public bool WasDestroyed { get; set; }
        
        public int ThreadUsedToCalculate { get; set; }

        public void SetState(EPathState pathState);
        
        public EPathState GetState();
        
        public void OnDestroy();
    }
}
