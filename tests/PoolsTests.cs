/*
 * Tests the plain MBPool, with and without a prefab, and the injected VMMonoBehaviourPool, which
 * creates items through GenericMonoFactory in a loaded scene. It also checks that the factory
 * injects each created component exactly once. PoolItem counts its inject calls, so a second
 * injection would raise the count above one.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace IXRANEX.Tests
{
    public class PoolItem : MonoBehaviour
    {
        public int Value;
        public int Injections;

        [Inject]
        void CountInjection() => Injections++;
    }

    [Collection("Unity")]
    public class PoolsTests
    {
        [Fact]
        public void MBPoolHandsOutPrefabClonesAndReusesReturnedOnes()
        {
            var prefab = new GameObject("Item").AddComponent<PoolItem>();
            prefab.Value = 7;
            var pool = new ExtensionMethods.MBPool<PoolItem>(prefab);

            var first = pool.Get();
            var second = pool.Get();
            pool.ReturnToPool(first);

            // The prefab is only cloned, never handed out itself. The clones copy its Value of 7.
            Assert.Equal(3, new[] { prefab, first, second }.Distinct().Count());
            Assert.Equal(7, first.Value);
            // A returned item is deactivated, and it is the next item Get gives back.
            Assert.False(first.gameObject.activeSelf);
            Assert.Same(first, pool.Get());
        }

        [Fact]
        public void MBPoolWithoutPrefabTakesByIndexAndClearsActiveOnce()
        {
            var pool = new ExtensionMethods.MBPool<PoolItem>();
            var items = new[] { pool.Get(), pool.Get(), pool.Get() };
            pool.ReturnToPool(items[0]);

            // Pool before the call: [items0]. ClearActive adds the still active items1 and items2
            // without adding items0 again. Get(1) then takes items1, the next two Gets give items0
            // and items2, and a fourth Get makes a new item.
            pool.ClearActive();

            Assert.Equal(3, items.Distinct().Count());
            Assert.DoesNotContain(items, item => item.gameObject.activeSelf);
            Assert.Same(items[1], pool.Get(1));
            Assert.Same(items[0], pool.Get());
            Assert.Same(items[2], pool.Get());
            Assert.DoesNotContain(pool.Get(), items);
        }

        static VMMonoBehaviourPool<PoolItem> CreatePoolInNamedScene()
        {
            // Loads the Pool scene before resolving the pool, with GenericMonoFactory bound so the
            // pool can create its items through it.
            Host.SetScenes("Pool");
            SceneManager.LoadSceneAsync("Pool");
            Host.PlayFrame();
            var container = new DiContainer();
            container.Bind<GenericMonoFactory>().AsCached();
            container.Bind<VMMonoBehaviourPool<PoolItem>>().AsCached();
            return container.Resolve<VMMonoBehaviourPool<PoolItem>>();
        }

        [Fact]
        public void VMPoolCreatesThroughTheFactoryUnderAParentAndReusesReturnedOnes()
        {
            var pool = CreatePoolInNamedScene();
            // The prefab is taken through Resources.Load, as a game would load it.
            Host.RegisterResource("Pool/Item", new GameObject("Item", typeof(PoolItem)));
            var prefab = Resources.Load<GameObject>("Pool/Item").GetComponent<PoolItem>();
            var parent = new GameObject("Parent").transform;
            pool.SetPrefab(prefab);

            var first = pool.Get(parent);
            pool.ReturnToPool(first);

            Assert.NotSame(prefab, first);
            Assert.Same(parent, first.transform.parent);
            // The prefab stays active; only the returned clone is deactivated.
            Assert.True(prefab.gameObject.activeSelf);
            Assert.False(first.gameObject.activeSelf);
            Assert.Same(first, pool.Get());
        }

        [Fact]
        public void FactoryInjectsEachCreatedComponentOnce()
        {
            var container = new DiContainer();
            container.Bind<GenericMonoFactory>().AsCached();
            var factory = container.Resolve<GenericMonoFactory>();
            var prefab = new GameObject("Item").AddComponent<PoolItem>();
            var parent = new GameObject("Parent").transform;

            // Four Create overloads: prefab, prefab with a parent, new object under a parent, and
            // a component added to an existing object. Each must be injected exactly once.
            var created = new[] { factory.Create(prefab), factory.Create(prefab, parent), factory.Create<PoolItem>(parent), factory.Create<PoolItem>(new GameObject("Holder")) };

            Assert.All(created, item => Assert.Equal(1, item.Injections));
        }

        [Fact]
        public void VMPoolPoolsASceneObjectAndClearsOrDeactivatesItsObjects()
        {
            var pool = CreatePoolInNamedScene();
            var sceneItem = new GameObject("SceneItem").AddComponent<PoolItem>();
            // A scene object used as the prefab is deactivated and becomes the first pooled item.
            // The first Get returns it and the second makes a clone.
            pool.SetPrefab(sceneItem);
            Assert.False(sceneItem.gameObject.activeSelf);
            Assert.Same(sceneItem, pool.Get());
            var clone = pool.Get();
            var items = new[] { sceneItem, clone };
            foreach (var item in items)
            {
                item.gameObject.SetActive(true);
            }

            // The test expects ClearActive(false) to pool the items but leave them active.
            // DeactivateAllInPool then turns them off, and Get(1) finds the clone at index 1.
            pool.ClearActive(false);
            Assert.All(items, item => Assert.True(item.gameObject.activeSelf));
            pool.DeactivateAllInPool();
            Assert.All(items, item => Assert.False(item.gameObject.activeSelf));
            Assert.Same(clone, pool.Get(1));
            clone.gameObject.SetActive(true);
            // ClearActive with no argument deactivates the active clone.
            pool.ClearActive();
            Assert.False(clone.gameObject.activeSelf);
            Assert.NotSame(sceneItem, clone);
        }
    }
}
