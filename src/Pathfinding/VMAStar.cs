/*
 * Generic multi-threaded A* search in which every node keeps one set of search state per slot, so
 * searches on different slots can share the graph. Slot 0 serves synchronous calls that ask for
 * it; slots 1..N serve thread-pool work items, and each slot owns reusable scratch lists and a
 * comparer. FindAPathWithThread reserves a slot and queues a work item. Otherwise it stores the
 * request in a pending list, high-priority first, for DequeueSearches to start later. A completed
 * search ends in CalculatePath, which resets the slot's node flags, rebuilds the path and costs,
 * publishes them and frees the slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace IXRANEX.Pathfinding
{
    public abstract class VMAStar<AstarNode, PathOutput>
        where AstarNode : VMAStarNode<AstarNode, PathOutput>
        where PathOutput : class, VMIPathFindingOutput<AstarNode, PathOutput>
    {
        public static bool DEBUG_MODE => false;

        /// <summary>
        /// Step distances are divided by this to express a neighbor's cost in tiles.
        /// </summary>
        protected const float UnitsPerTile = 2f;
        /// <summary>
        /// Penalty per tile of step cost above one, charged only when a step exceeds 2 tiles while
        /// terrain climbing is counted.
        /// </summary>
        protected const float ClimbingCost = 10;

        /// <summary>
        /// Asynchronous slot count after clamping; every slot array holds one more entry, for slot
        /// 0.
        /// </summary>
        public int ThreadsToUse { get; private set; } = -1;
        
        /// <summary>
        /// True marks a reserved slot; index 0 is for synchronous searches and the rest for
        /// thread-pool searches. The array is also the lock for reserving and releasing slots.
        /// </summary>
        private bool[] ThreadsIDsInUse;
        private CalculationData[] CalculationDataPerThread;

        /// <summary>
        /// Pending requests: high-priority ones at the front in arrival order, then normal ones in
        /// arrival order.
        /// </summary>
        private LinkedList<(AstarNode start, AstarNode goal, PathOutput outputData)> PathsToFindByThreadsQueue = new();
        /// <summary>
        /// Last high-priority entry in the pending list, or null when none is left; new
        /// high-priority requests go right after it.
        /// </summary>
        private LinkedListNode<(AstarNode start, AstarNode goal, PathOutput outputData)> LastHighPriorityNode;

        /// <summary>
        /// Per-slot scratch state that is reused by every search run on that slot.
        /// </summary>
        class CalculationData
        {
            public int ThreadID;
            /// <summary>
            /// Nodes whose flags for this slot were set during a search, so they can be reset
            /// afterwards without walking the whole graph.
            /// </summary>
            public List<AstarNode> ClearListPerThread;
            /// <summary>
            /// Open set kept sorted ascending by the comparer, so index 0 is always the next node
            /// to expand.
            /// </summary>
            public List<AstarNode> OpenListPerThread;
            public VMAStarNodeComparer<AstarNode, PathOutput> Comparer;

            public void Initialize(int threadID)
            {
                this.ThreadID = threadID;
                
                ClearListPerThread = new();
                OpenListPerThread = new();
                Comparer = new(threadID);
            }
        }

        public VMAStar(int threadsToUse)
        {
            // Caps the request at the pool's minimum worker count. Asking for 16 with a minimum of
            // 8 gives 8 asynchronous slots plus slot 0, so arrays of length 9. Node per-slot
            // arrays are indexed by these slot IDs.
            ThreadPool.GetMinThreads(out var worker, out var iocp);
            threadsToUse = Mathf.Min(worker, threadsToUse);

            ThreadsIDsInUse = new bool[threadsToUse + 1];
            CalculationDataPerThread = new CalculationData[threadsToUse + 1];

            for (int i = 0, len = threadsToUse + 1; i < len; i++)
            {
                var calculationData = new CalculationData();
                calculationData.Initialize(i);
                
                CalculationDataPerThread[i] = calculationData;
            }
            this.ThreadsToUse = threadsToUse;
        }

        public void ClearSearchesQueue()
        {
            // Drops pending requests without touching their output objects; searches already
            // running go on.
            LastHighPriorityNode = null;
            PathsToFindByThreadsQueue.Clear();
        }

        public void DequeueSearches()
        {
            // Starts pending requests in list order as long as a slot is free; each start reserves
            // a slot.
            while (PathsToFindByThreadsQueue.Count > 0 && IsAnyThreadAvailable())
            {
                var currentNode = PathsToFindByThreadsQueue.First;
                var first = PathsToFindByThreadsQueue.First.Value;

                var start = first.start;
                var goal = first.goal;
                var outputData = first.outputData;

                // Resets the marker when the last high-priority entry leaves, so the next
                // high-priority request goes to the front.
                if (currentNode == LastHighPriorityNode)
                {
                    LastHighPriorityNode = null;
                }
				
                PathsToFindByThreadsQueue.RemoveFirst();
				
                ExecuteFindAPathWithThread(start, goal, outputData);
            }
        }

        /// <summary>
        /// With a free slot the search starts now. Otherwise it is queued and only runs once
        /// DequeueSearches is called with a slot free.
        /// </summary>
        public void FindAPathWithThread(AstarNode start, AstarNode goal, PathOutput outputData)
        {
            if (!IsAnyThreadAvailable())
            {
                if (!outputData.IsHighPriority)
                {
                    PathsToFindByThreadsQueue.AddLast((start, goal, outputData));
                    return;
                }

                // Example: pending [H1, N1] with the marker on H1; a new H2 gives [H1, H2, N1] and
                // the marker moves to H2.
                if (LastHighPriorityNode != null)
                {
                    PathsToFindByThreadsQueue.AddAfter(LastHighPriorityNode, (start, goal, outputData));
                    LastHighPriorityNode = LastHighPriorityNode.Next;
                    return;
                }

                PathsToFindByThreadsQueue.AddFirst((start, goal, outputData));
                LastHighPriorityNode = PathsToFindByThreadsQueue.First;
                return;
            }

            ExecuteFindAPathWithThread(start, goal, outputData);
        }

        private void ExecuteFindAPathWithThread(AstarNode start, AstarNode goal, PathOutput outputData)
        {
            // Gets an entry when the output is destroyed; the work item reads it under a lock and
            // gives up if that happened before it began.
            List<string> interruptFindAPath = new();
            string interruptSource = "Unknown Stack Trace ";
            // Reserved on the caller's thread and passed to FindAPath. If no slot is free this is
            // -1, and FindAPath then waits for one itself.
            var threadID = GetThreadID();

            outputData.OnDestroyed += () =>
            {
                interruptFindAPath.Add(interruptSource);
            };
            // Every early exit frees the reserved slot itself, because FindAPath, which would
            // otherwise free it, is never reached.
            ThreadPool.QueueUserWorkItem((a) =>
            {
                lock (interruptFindAPath)
                {
                    if (interruptFindAPath.Count > 0)
                    {
                        Debug.LogWarning($"Find Path [Start]: {(start != null ? start.Position.ToString() : "NULL")} [End]: {(goal != null ? goal.Position.ToString() : "NULL")} INTERRUPTED. invoke source stack:\n\n{interruptFindAPath[0]}\n\n------End Source Stack-------");
                        ReleaseReservedThread(threadID);
                        return;
                    }
                }

                lock (outputData)
                {
                    // The second test catches a destroyed Unity object, whose reference is not
                    // null but which evaluates as false.
                    if (outputData == null || outputData is ScriptableObject scriptableObject && !scriptableObject)
                    {
                        Debug.LogWarning($"Find Path [Start]: {(start != null ? start.Position.ToString() : "NULL")} [End]: {(goal != null ? goal.Position.ToString() : "NULL")} outputData is null.");
                        ReleaseReservedThread(threadID);
                        return;
                    }

                    // Requests whose output is still in the Unknown state are dropped rather than
                    // searched.
                    if (outputData.GetState() == EPathState.Unknown)
                    {
                        Debug.LogWarning($"Find Path [Start]: {(start != null ? start.Position.ToString() : "NULL")} [End]: {(goal != null ? goal.Position.ToString() : "NULL")} PathState is Unknown instead of calculating");
                        ReleaseReservedThread(threadID);
                        return;
                    }
                }

                FindAPath(start, goal, outputData, false, threadID);
            });
        }

        /// <summary>
        /// Synchronous search on slot 0 with no output object, so Default distance and climbing
        /// rules apply and only the returned list carries the result.
        /// </summary>
        public List<AstarNode> FindAPath(AstarNode start, AstarNode goal)
        {
            return FindAPath(start, goal, default, true);
        }

        /// <summary>
        /// Only slots 1 and up count; slot 0 is kept for synchronous searches.
        /// </summary>
        protected virtual bool IsAnyThreadAvailable()
        {
            lock (ThreadsIDsInUse)
            {
                for (int i = 1, len = ThreadsIDsInUse.Length; i < len; i++)
                {
                    if (!ThreadsIDsInUse[i])
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }
        
        /// <summary>
        /// Reserves and returns a slot ID, or -1 when none is free; with getOnlyFirstThread only
        /// slot 0 is tried.
        /// </summary>
        private int GetThreadID(bool getOnlyFirstThread = false)
        {
            lock (ThreadsIDsInUse)
            {
                if (getOnlyFirstThread)
                {
                    if (!ThreadsIDsInUse[0])
                    {
                        ThreadsIDsInUse[0] = true;
                        return 0;
                    }
                }
                else
                {
                    for (int i = 1, len = ThreadsIDsInUse.Length; i < len; i++)
                    {
                        if (!ThreadsIDsInUse[i])
                        {
                            ThreadsIDsInUse[i] = true;
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// The -1 "no slot" value, like any negative ID, is ignored.
        /// </summary>
        private void ReleaseReservedThread(int threadID)
        {
            lock (ThreadsIDsInUse)
            {
                if (threadID >= 0)
                {
                    ThreadsIDsInUse[threadID] = false;
                }
            }
        }

        /// <summary>
        /// Runs one A* search on a slot. Returns the path from start to goal, or an empty list when
        /// no path exists, the search is interrupted or it throws. Results also go to outputData
        /// when given, and the slot is freed in CalculatePath or in the exception handler.
        /// </summary>
        public List<AstarNode> FindAPath(AstarNode start, AstarNode goal, PathOutput outputData,
            bool useOnlyFirstThread = false, int reservedThreadID = -1)
        {
            var id = -1;

            List<AstarNode> clearList = null;

            try
            {
                id = reservedThreadID >= 0 ? reservedThreadID : GetThreadID(useOnlyFirstThread);
                // A busy slot 0 is only logged; the search then waits below for any asynchronous
                // slot.
                if (useOnlyFirstThread && id == -1)
                {
                    Debug.LogError($"Find Path [Start]: {(start != null ? start.Position.ToString() : "NULL")} [End]: {(goal != null ? goal.Position.ToString() : "NULL")} want useOnlyFirstThread but is already in use now!");
                }

                // Polls every 10 ms until a slot frees up, blocking the calling thread meanwhile.
                while (id == -1)
                {
                    Thread.Sleep(10);
                    
                    id = GetThreadID();
                }

                var calculationData = CalculationDataPerThread[id];
                var openList = calculationData.OpenListPerThread;
                openList.Clear();
                
                clearList = calculationData.ClearListPerThread;
                // A non-empty list means an earlier search on this slot left flags set; it is
                // logged here and reset with this search's nodes in CalculatePath.
                if (clearList == null || clearList.Count > 0)
                {
                    Debug.LogError(string.Format("FindAPath clearList for threadID:{0} was not cleared!", id));
                }

                // notUsingWalls and clearTerrain are true only for Default or no output, and
                // usingWalls only for Walls; any other check type leaves all three false.
                var notUsingWalls = outputData == null || outputData.PathCheckType == EPathCheckType.Default;
                var usingWalls = outputData?.PathCheckType == EPathCheckType.Walls;
                var clearTerrain = outputData == null || outputData.PathCheckType == EPathCheckType.Default;

                // Clearing start's parent is what ends the parent walk in CalculatePath. Other
                // nodes get their cost and parent overwritten when first added to the open list.
                start.ClearThreadData(id);
                goal.ClearThreadData(id);

                // Node locks guard neighbor building and per-slot fields, since searches on
                // several slots may touch the same node.
                lock(goal)
                {
                    goal.SetNeighbors();
                }

                // In Default mode the subclass decides whether to search at all; in other modes
                // the goal itself must be available for this request. If the check fails, no
                // search runs and the result is an empty path.
                if ((!notUsingWalls && goal.IsAvailable(start, goal, id, outputData)) ||
                    (notUsingWalls && CanStartPathFinding(start, goal, outputData)))
                {
                    if (outputData != null)
                    {
                        lock (outputData)
                        {
                            outputData.ThreadUsedToCalculate = id;
                        }
                    }

                    OnStartPathFinding(start, goal, outputData);

                    // Start equal to goal gives a one-node path straight away.
                    if (start == goal)
                    {
                        return CalculatePath(start, outputData, id);
                    }

                    start.CheckForIgnore(start, goal, id, outputData);

                    AstarNode currentNode = default(AstarNode);

                    openList.Add(start);
                    lock(start)
                    {
                        start.IsToConsider[id] = true;
                    }
                    // Every node whose flags get set is also recorded in the clear list, so
                    // CalculatePath can reset it.
                    clearList.Add(start);

                    var comparer = calculationData.Comparer;

                    while (openList.Count > 0)
                    {
                        // Pops the node with the lowest estimated cost from the sorted front.
                        currentNode = openList[0];
                        openList.RemoveAt(0);

                        // Checked on every pop, so a destroyed or interrupted request stops within
                        // one expansion and ends with an empty path.
                        if (outputData != null && (outputData.WasDestroyed || outputData.GetState() == EPathState.Interrupted))
                        {
                            return CalculatePath(default(AstarNode), outputData, id);
                        }

                        // The goal is accepted when popped, not when first reached, so its cost is
                        // final by then.
                        if (currentNode == goal)
                        {
                            return CalculatePath(currentNode, outputData, id);
                        }
                        
                        lock (currentNode)
                        {
                            currentNode.SetNeighbors();
                        }

                        for (int i = 0, neighborCount = currentNode.NeighborsCount; i < neighborCount; i++)
                        {
                            var neighbor = currentNode.Neighbors[i];
                            var weightMultiplier = currentNode.NeighborsWeightMultipliers[i];
                            
                            // 如果开启了墙壁寻路， 但是当前邻居不是墙壁路径，也直接跳过
                            if (usingWalls && weightMultiplier != 1f)
                            {
                                continue;
                            }

                            lock (neighbor)
                            {
                                // Nodes already expanded on this slot are never revisited.
                                if (neighbor.Checked[id])
                                {
                                    continue;
                                }

                                if (outputData?.GetState() == EPathState.Interrupted)
                                {
                                    // Break leaves only the neighbor loop; the outer loop sees the
                                    // Interrupted state on its next pop.
                                    break;
                                }

                                if (!neighbor.IsAvailable(start, goal, id, outputData))
                                {
                                    continue;
                                }

                                // Nodes flagged ToIgnore skip the subclass's edge check but still
                                // had to pass IsAvailable.
                                if (!(neighbor.ToIgnore[id] || IsNeighborAvailableForNode(currentNode, neighbor, outputData)))
                                {
                                    continue;
                                }
                            }

                            var nodeWeight = neighbor.Weight;
                            
                            // 获取邻居权重，不使用墙壁计算
                            weightMultiplier = nodeWeight == 0
                                ? 0
                                : GetEstimatedNeighborCost(currentNode, neighbor, outputData) /
                                  UnitsPerTile;
                            
                            // Step cost in tiles, from GetEstimatedNeighborCost. In Default mode a
                            // flat 2-unit step gives (2 + 0) / 2 = 1. A 4-unit straight rise gives
                            // (4 + 2) / 2 = 3, which is above 2, so climbCost = (3 - 1) * 10 = 20
                            // and the multiplier drops to 1. A zero-weight node adds no step cost.
                            float climbCost = 0f;
                            if (clearTerrain && weightMultiplier > 2f)
                            {
                                climbCost = (weightMultiplier - 1) * ClimbingCost;
                                weightMultiplier = 1;
                            }

                            // The cost so far grows along parent links; adding the
                            // distance-to-goal heuristic gives the value the open list is sorted
                            // by.
                            var newCost = currentNode.Cost[id] + (nodeWeight * weightMultiplier) + climbCost;
                            var newEstimatedCost = newCost + GetEstimatedCost(neighbor, goal, outputData);

                            var openContainsNode = neighbor.IsToConsider[id];

                            // A node joins the open list when first seen, or is repositioned when
                            // the new estimate beats its stored one.
                            if (!openContainsNode || (newEstimatedCost < neighbor.EstimatedCost[id]))
                            {
                                if (openContainsNode)
                                {
                                    // Removal must come before the costs change, because
                                    // BinarySearch finds the node by its current estimate and
                                    // position.
                                    openList.RemoveAt(openList.BinarySearch(neighbor, comparer));
                                }
                                else
                                {
                                    lock (neighbor)
                                    {
                                        neighbor.IsToConsider[id] = true;
                                    }

                                    clearList.Add(neighbor);
                                }
                                
                                lock (neighbor)
                                {
                                    neighbor.Cost[id] = newCost;
                                    neighbor.EstimatedCost[id] = newEstimatedCost;
                                    neighbor.Parent[id] = currentNode;
                                }

                                // The node is not in the list here, and the comparer returns 0
                                // only for the same node. So BinarySearch returns a negative value
                                // whose complement is the sorted insertion index.
                                int index2Insert = ~openList.BinarySearch(neighbor, comparer);
                                if (index2Insert >= openList.Count)
                                {
                                    openList.Add(neighbor);
                                }
                                else
                                {
                                    openList.Insert(index2Insert, neighbor);
                                }
                            }
                        }

                        lock (currentNode)
                        {
                            // Marked as expanded only after all its neighbors have been processed.
                            currentNode.Checked[id] = true;
                        }

                        clearList.Add(currentNode);
                    }
                }

                // Reached when the open list runs empty or the start check fails: no path.
                return CalculatePath(default(AstarNode), outputData, id);
            }
            catch (Exception pathFindingException)
            {
                // Resets this slot's flags so its next search starts clean; clearList is still
                // null if the failure came before it was fetched.
                ClearThreadDataInList(id, clearList);
                return HandlePathFindingException(pathFindingException, outputData, id, start, goal);
            }
        }

        /// <summary>
        /// Logs the failure, then writes an empty result and frees the slot. A failed search thus
        /// ends as NotExisting unless it was already Interrupted; a second failure in here is
        /// logged, not rethrown.
        /// </summary>
        List<AstarNode> HandlePathFindingException(Exception pathFindingException, PathOutput outputData, int threadID,
            AstarNode start, AstarNode goal)
        {
            var path = new List<AstarNode>();
            LogException(pathFindingException, start, goal);

            try
            {
                SetOutputData(outputData, path, new());

                if (threadID >= 0)
                {
                    ThreadsIDsInUse[threadID] = false;
                }
            }
            catch (Exception e)
            {
                LogException(e, start, goal);
            }

            return path;
        }

        void LogException(Exception exception, AstarNode start, AstarNode goal)
        {
            Debug.LogError("[Start]: " + (start != null ? start.Position.ToString() : "NULL") + " [End]: " +
                           (goal != null ? goal.Position.ToString() : "NULL") + "\n" + exception.GetType().Name + ": " +
                           exception.Message + " (" + exception.StackTrace + ")");
        }

        /// <summary>
        /// Copies path and costs into the output under its lock; PathValue is the last cumulative
        /// cost, or 0 for an empty path. An Interrupted state is kept, otherwise the state becomes
        /// Exists or NotExisting. The finish hook runs even without an output.
        /// </summary>
        private void SetOutputData(PathOutput outputData, List<AstarNode> path, List<float> pathCosts)
        {
            if (outputData != null)
            {
                lock (outputData)
                {
                    outputData.AStarNodes = path.Count > 0 ? path.ToList() : new();
                    outputData.PathCosts = pathCosts.Count > 0 ? pathCosts.ToList() : new();
                    outputData.PathValue = pathCosts.Count > 0 ? pathCosts[^1] : 0;
                    
                    if (outputData.GetState() != EPathState.Interrupted)
                    {
                        outputData.SetState(path.Count > 0 ? EPathState.Exists : EPathState.NotExisting);
                    }
                }
            }

            OnFinishCalculatePathFinding(outputData);
        }

        /// <summary>
        /// Resets this slot's node flags, then walks parent links back from finalNode and computes
        /// the costs. It then publishes the result and frees the slot; a null finalNode gives an
        /// empty path.
        /// </summary>
        private List<AstarNode> CalculatePath(AstarNode finalNode, PathOutput outputData, int threadID)
        {
            OnBeginCalculatePathFinding(outputData);
            
            var path = new List<AstarNode>();
            var pathCosts = new List<float>();
            var calculationData = CalculationDataPerThread[threadID];

            ClearThreadData(calculationData);

            if (finalNode != null)
            {
                var nextNode = finalNode;
                while (nextNode != null)
                {
                    // Nodes flagged ToIgnore for this slot are walked through but left out; if all
                    // are ignored, finalNode alone forms the path.
                    if (!nextNode.ToIgnore[threadID])
                    {
                        path.Add(nextNode);
                    }

                    nextNode = nextNode.Parent[threadID];
                }

                if (path.Any())
                {
                    path.Reverse();
                }
                else
                {
                    path.Add(finalNode);
                }

                bool notUsingWalls = outputData == null || outputData.PathCheckType == EPathCheckType.Default;
                /* 以下原理类似A*算法，都是根据距离计算出一个权重，用于查询每个节点到下一个节点所需的花费，以帮助角色选择最小的花费节点 */
                float costMultiplier = outputData?.FinalCostMultiplier ?? 1f;
                // Two cumulative entries per segment: the cost at its midpoint, then the cost at
                // its end, each side taking half the distance and its endpoint's weighted cost.
                // Two flat nodes 2 units apart with weight 1 give midpoint 1 + 0.5 = 1.5 and end
                // 1.5 + 1 + 0.5 = 3.
                for (int i = 0; i < path.Count - 1; i++)
                {
                    var current = path[i];
                    var next = path[i + 1];

                    var distance = GetDistanceBetweenNodes(current, next, outputData) * 0.5f;
                    var weightMultiplier = 0f;

                    for (int j = 0, count = current.NeighborsCount; j < count; j++)
                    {
                        if ((current.Neighbors[j]).Equals(next))
                        {
                            weightMultiplier = current.NeighborsWeightMultipliers[j];
                            break;
                        }
                    }

                    var weight = current.Weight * costMultiplier;

                    weightMultiplier = weight == 0f
                        ? 0f
                        : GetEstimatedNeighborCost(current, next, outputData) / UnitsPerTile;

                    var climbCost = 0f;

                    if (notUsingWalls && weightMultiplier > 2f)
                    {
                        climbCost = (weightMultiplier - 1) * ClimbingCost * costMultiplier;
                        weightMultiplier = 1;
                    }

                    var pathValue = distance + (weight * weightMultiplier * 0.5f) + (climbCost * 0.5f);

                    if (i > 0)
                    {
                        pathValue += pathCosts[^1];
                    }

                    pathCosts.Add(pathValue);
                    pathCosts.Add(pathValue + distance + (next.Weight * costMultiplier * weightMultiplier * 0.5f) + (climbCost * 0.5f));
                }
            }

            SetOutputData(outputData, path, pathCosts);
            // Frees the slot only after the output has been written.
            lock (ThreadsIDsInUse)
            {
                ThreadsIDsInUse[threadID] = false;
            }
            return path;
        }

        private void ClearThreadData(CalculationData calculationData)
        {
            ClearThreadDataInList(calculationData.ThreadID, calculationData.ClearListPerThread);
        }

        /// <summary>
        /// Resets only the open and expanded flags; cost and parent are overwritten when a later
        /// search first adds the node to its open list.
        /// </summary>
        private void ClearThreadDataInList(int threadID, List<AstarNode> clearList)
        {
            if (clearList == null)
            {
                return;
            }

            foreach (var node in clearList)
            {
                lock (node)
                {
                    node.IsToConsider[threadID] = false;
                    node.Checked[threadID] = false;
                }
            }

            clearList.Clear();
        }

        /// <summary>
        /// Gate for Default-mode searches; returning false ends the search with an empty path.
        /// </summary>
        protected abstract bool CanStartPathFinding(AstarNode start, AstarNode goal, PathOutput outputData);

        /// <summary>
        /// Extra per-edge filter, skipped for neighbors flagged ToIgnore; the base accepts every
        /// edge.
        /// </summary>
        protected virtual bool IsNeighborAvailableForNode(AstarNode node, AstarNode neighbor, PathOutput outputData)
        {
            return true;
        }

        protected virtual void OnStartPathFinding(AstarNode start, AstarNode goal, PathOutput outputData)
        {
        }

        protected virtual void OnBeginCalculatePathFinding(PathOutput outputData)
        {
        }

        protected virtual void OnFinishCalculatePathFinding(PathOutput outputData)
        {
        }

        /// <summary>
        /// Returns distance plus, in Default mode only, half the height change capped at 500;
        /// callers divide the sum by UnitsPerTile.
        /// </summary>
        protected virtual float GetEstimatedNeighborCost(AstarNode node, AstarNode neighbor, PathOutput outputData)
        {
            var height = 0f;

            if (outputData == null || outputData.PathCheckType == EPathCheckType.Default)
            {
                var heightDifference = Math.Abs(neighbor.Position.y - node.Position.y) / UnitsPerTile;
                height = heightDifference < 0 ? 0 : heightDifference > 500 ? 500f : heightDifference;
            }

            return GetDistanceBetweenNodes(node, neighbor, outputData) + height;
        }

        /// <summary>
        /// Heuristic used to order the open list; it measures distance the same way as the steps
        /// do.
        /// </summary>
        protected virtual float GetEstimatedCost(AstarNode start, AstarNode goal, PathOutput outputData)
        {
            return GetDistanceBetweenNodes(start, goal, outputData);
        }

        /// <summary>
        /// With no output or Default mode this is 3D distance; other modes ignore height and
        /// measure on the XZ plane.
        /// </summary>
        protected float GetDistanceBetweenNodes(AstarNode start, AstarNode goal, PathOutput outputData)
        {
            Vector3 startPosition = start.Position, goalPosition = goal.Position;

            return outputData == null || outputData.PathCheckType == EPathCheckType.Default
                ? Vector3.Distance(startPosition, goalPosition)
                : Vector2.Distance(new Vector2(startPosition.x, startPosition.z),
                    new Vector2(goalPosition.x, goalPosition.z));
        }
    }
}
