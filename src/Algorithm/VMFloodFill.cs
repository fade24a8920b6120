/*
 * Fills a connected region of grid cells inside the inclusive box minX..maxX by minY..maxY. It
 * offers a plain four-neighbour fill and a scan-line fill that handles a row run at a time.
 * fillCondition receives the cell the fill came from and the cell to test, and fillAction marks a
 * cell. No visited set is kept, so a fill ends only if fillAction changes state so that
 * fillCondition rejects cells already filled. Both fills return false when the start is outside
 * the box or rejected, and true otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXRANEX.Algorithm
{
    public class VMFloodFill
    {
        /// <summary>
        /// Pairs a cell with the neighbour it was reached from, so fillCondition can compare the
        /// two cells.
        /// </summary>
        private struct SourceToNode
        {
            public Vector2Int SourceNode;
            public Vector2Int TargetNode;

            public SourceToNode(Vector2Int sourceNode, Vector2Int targetNode)
            {
                SourceNode = sourceNode;
                TargetNode = targetNode;
            }
        }
        
        /// <summary>
        /// The start is tested as its own source. Each popped pair whose condition holds is filled,
        /// and its in-box neighbours at x - 1, y - 1, x + 1 and y + 1 are pushed; the last one
        /// pushed is popped first, so the fill runs depth-first along +y. A cell can be pushed
        /// several times and is filled again if the condition still accepts it.
        /// </summary>
        public static bool FloodFill(int minX, int minY, int maxX, int maxY, Vector2Int startPoint, Func<Vector2Int, Vector2Int, bool> fillCondition,  Action<Vector2Int> fillAction)
        {
            Vector2Int sourceNode = startPoint;
            if (startPoint.x < minX || startPoint.x > maxX || startPoint.y < minY || startPoint.y > maxY || fillCondition(sourceNode, startPoint) == false)
            {
                return false;
            }
        
            Stack<SourceToNode> nodesToVisit = new Stack<SourceToNode>();

            void AddNode(int sx, int sy, int nx, int ny)
            {
                nodesToVisit.Push(new SourceToNode(new Vector2Int(sx, sy), new Vector2Int(nx, ny)));
            }
        
            nodesToVisit.Push(new SourceToNode(startPoint, startPoint));
            while (nodesToVisit.Count > 0)
            {
                SourceToNode current = nodesToVisit.Pop();
                sourceNode = current.SourceNode;
                Vector2Int targetNode = current.TargetNode;
                if (fillCondition(sourceNode, targetNode))
                {
                    fillAction(targetNode);

                    if (targetNode.x > minX)
                    {
                        AddNode(targetNode.x, targetNode.y, targetNode.x - 1, targetNode.y);
                    }
    
                    if (targetNode.y > minY)
                    {
                        AddNode(targetNode.x, targetNode.y, targetNode.x, targetNode.y - 1);
                    }

                    if (targetNode.x < maxX)
                    {
                        AddNode(targetNode.x, targetNode.y, targetNode.x + 1, targetNode.y);
                    }

                    if (targetNode.y < maxY)
                    {
                        AddNode(targetNode.x, targetNode.y, targetNode.x, targetNode.y + 1);
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Each popped seed is widened left and right into the run of accepted cells on its row,
        /// and the run is filled; ScanLineAction pushes seeds for the rows at y - 1 and y + 1.
        /// </summary>
        public static bool ScanLineFloodFill(int minX, int minY, int maxX, int maxY, Vector2Int startPoint, Func<Vector2Int, Vector2Int, bool> fillCondition,  Action<Vector2Int> fillAction)
        {
            Vector2Int sourceNode = startPoint;

            if (startPoint.x < minX || startPoint.x > maxX || startPoint.y < minY || startPoint.y > maxY)
            {
                return false;
            }
            
            if (fillCondition(sourceNode, startPoint) == false)
            {
                return false;
            }
        
            Stack<Vector2Int> nodesToVisit = new Stack<Vector2Int>();

            nodesToVisit.Push(startPoint);
            
            while (nodesToVisit.Count > 0)
            {
                Vector2Int currentNode = nodesToVisit.Pop();
                int xScan = currentNode.x;
                int x1 = currentNode.x;
                Vector2Int targetNode = new Vector2Int(xScan, currentNode.y);
                sourceNode = targetNode;
                
                // Walks left while cells are accepted, testing each with the cell to its right as
                // source; the loop exits with xScan on the first rejected column or on minX - 1,
                // and the increment after it steps back onto the run's leftmost cell.
                while (xScan >= minX && fillCondition(sourceNode, targetNode))
                {
                    sourceNode = targetNode;
                    xScan--;
                    targetNode = new Vector2Int(xScan, currentNode.y);
                }
                
                xScan++;

                bool spanTop = false, spanBottom = false;
                currentNode = new Vector2Int(xScan, currentNode.y);
                
                // Cells from the run's left end to the seed already passed the left walk, so they
                // are filled without being tested again.
                while (xScan <= x1)
                {
                    ScanLineAction(ref xScan, ref sourceNode, ref spanTop, ref nodesToVisit, ref spanBottom, ref currentNode, minY, maxY, fillCondition, fillAction);
                }

                // Right of the seed, each cell is tested before filling, with the last filled cell
                // as source, up to maxX.
                while (xScan <= maxX && fillCondition(sourceNode, currentNode))
                {
                    ScanLineAction(ref xScan, ref sourceNode, ref spanTop, ref nodesToVisit, ref spanBottom, ref currentNode, minY, maxY, fillCondition, fillAction);
                }
            }

            return true;
        }
        
        /// <summary>
        /// Fills currentNode and tests its neighbours at y - 1 and y + 1 against it. A seed is
        /// pushed only where a run of accepted cells starts in that row, and the span flags record
        /// whether the previous column's neighbour was accepted. Example: at y - 1, if columns 2 to
        /// 4 are accepted, 5 is rejected and 6 is accepted, seeds go to 2 and 6.
        /// </summary>
        private static void ScanLineAction(ref int xScan, ref Vector2Int sourceNode, ref bool spanTop, ref Stack<Vector2Int> nodesToVisit, ref bool spanBottom, ref Vector2Int currentNode, int minY, int maxY, Func<Vector2Int, Vector2Int, bool> fillCondition, Action<Vector2Int> fillAction)
        {
            sourceNode = currentNode;
            fillAction(currentNode);

            if (currentNode.y > minY)
            {
                Vector2Int topNode = new Vector2Int(currentNode.x, currentNode.y - 1);
                bool topFillAllowed = fillCondition(sourceNode, topNode);
                if (!spanTop && topFillAllowed)
                {
                    nodesToVisit.Push(topNode);
                    spanTop = true;
                }
                else if (spanTop && !topFillAllowed)
                {
                    spanTop = false;
                }
            }
            
            if (currentNode.y < maxY)
            {
                Vector2Int bottomNode = new Vector2Int(currentNode.x, currentNode.y + 1);
                bool bottomFillAllowed = fillCondition(sourceNode, bottomNode);
                if (!spanBottom && bottomFillAllowed)
                {
                    nodesToVisit.Push(bottomNode);
                    spanBottom = true;
                }
                else if (spanBottom && !bottomFillAllowed)
                {
                    spanBottom = false;
                }
            }

            xScan++;
            currentNode = new Vector2Int(xScan, currentNode.y);
        }
    }
}
