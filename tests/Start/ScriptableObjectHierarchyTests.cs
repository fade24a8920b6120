/*
 * Tests the parent and child links of VMScriptableObject instances: moving a child to another
 * parent, destroying a parent together with its descendants, a poolable parent handing its
 * children to a pooling manager, and SetParent refusing a destroyed parent. Node's AddChild relies
 * on the inherited instance-level CreateInstance to link each new node under the caller.
 */
using System;
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests;

public class Node : VMScriptableObject, IDisposable
{
    /// <summary>
    /// Set by Dispose, so a test can check after destruction whether the hierarchy disposed this
    /// node.
    /// </summary>
    public bool Disposed;

    /// <summary>
    /// Calls the inherited instance-level CreateInstance, which the destruction tests expect to
    /// register the new node as this node's child.
    /// </summary>
    public Node AddChild() => CreateInstance<Node>();

    public void Dispose() => Disposed = true;
}

/// <summary>
/// Being IVMPoolable is what makes a destroyed parent of this type hand its children to the pool
/// instead of destroying them.
/// </summary>
public class PoolableNode : Node, IVMPoolable
{
    public void OnReturnToPool()
    {
    }
}

[Collection("Unity")]
public class ScriptableObjectHierarchyTests
{
    [Fact]
    public void ChildrenMoveBetweenParentsAndKeepTheirNames()
    {
        var first = ScriptableObject.CreateInstance<Node>();
        var second = ScriptableObject.CreateInstance<Node>();
        // Created with first as its parent, so SetParent below must also remove it from
        // first.Children.
        var child = VMScriptableObject.CreateInstance(first);
        child.name = "Child";

        child.SetParent(second);

        Assert.Empty(first.Children);
        Assert.Equal(new VMScriptableObject[] { child }, second.Children);
        Assert.Same(second, child.Parent);
        Assert.Equal("Child", child.GameObjectName);
        // The serialization ID is expected to be the decimal string of the Unity instance ID.
        Assert.Equal(child.GetInstanceID().ToString(), child.GetSerializationID());
        child.ClearParent();
        Assert.Null(child.Parent);
    }

    [Fact]
    public void DestroyingAParentDestroysAndDisposesItsChildren()
    {
        var parent = ScriptableObject.CreateInstance<Node>();
        var child = parent.AddChild();
        var grandChild = child.AddChild();

        VMScriptableObject.DestroyImmediate(parent);

        // Assert.False on a UnityEngine.Object uses its bool conversion, which is false once
        // destroyed; the C# references stay non-null, so Disposed can still be read below.
        Assert.False(child);
        Assert.False(grandChild);
        Assert.True(child.Disposed);
        Assert.True(grandChild.Disposed);
    }

    [Fact]
    public void APoolableParentHandsItsChildrenToThePool()
    {
        var pool = ScriptableObject.CreateInstance<VMScriptableObjectsPoolingManager>();
        var parent = ScriptableObject.CreateInstance<PoolableNode>();
        var child = parent.AddChild();

        VMScriptableObject.DestroyImmediate(parent);
        // The child is checked only after the pool is destroyed too, and must still be alive,
        // undisposed and without a parent.
        VMScriptableObject.DestroyImmediate(pool);

        Assert.True(child);
        Assert.False(child.Disposed);
        Assert.Null(child.Parent);
    }

    [Fact]
    public void SetParentRefusesADestroyedParent()
    {
        var parent = ScriptableObject.CreateInstance<Node>();
        var child = ScriptableObject.CreateInstance<Node>();
        VMScriptableObject.DestroyImmediate(parent);
        // Capture starts after the destroy, so Assert.Single below counts only what SetParent
        // logs.
        using var capture = new LogCapture();

        child.SetParent(parent);

        Assert.Null(child.Parent);
        Assert.Contains("SetParent() failed", Assert.Single(capture.Entries).Message);
    }
}
