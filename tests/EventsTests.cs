/*
 * Tests VMEventVoid and the int event type. Covered are direct handlers, forwarding through
 * EventsToPropagate, scene listeners that must stop receiving, and CleanupAll. Every response
 * lands on an EventReceiver whose Calls and Last values are asserted afterwards.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;
using Object = UnityEngine.Object;

namespace IXRANEX.Tests
{
    public class IntEvent : VMEventOneParameter<int>
    {
    }

    // Plain [Serializable] would be IXRANEX.SerializableAttribute here.
    [System.Serializable]
    public class IntUnityEvent : UnityEvent<int>
    {
    }

    public class IntEventListener : VMEventOneParameterListener<int, IntEvent, IntUnityEvent>
    {
    }

    public class EventReceiver : MonoBehaviour
    {
        public int Calls;
        public int Last;

        public void OnRaised() => Calls++;

        public void OnValue(int value)
        {
            Calls++;
            Last = value;
        }
    }

    [Collection("Unity")]
    public class EventsTests
    {
        readonly DiContainer Container = new DiContainer();

        static T Create<T>(string name = "Event") where T : ScriptableObject
        {
            var created = ScriptableObject.CreateInstance<T>();
            created.name = name;
            return created;
        }

        static EventReceiver Receiver()
        {
            var receiver = new GameObject("Receiver").AddComponent<EventReceiver>();
            // Receivers survive scene loads, so the scene test can still read the counts of
            // receivers whose listeners were unloaded.
            Object.DontDestroyOnLoad(receiver);
            return receiver;
        }

        /// <summary>
        /// Builds Unity's serialized object-reference form from the object's instance ID, for use
        /// in JSON written into serialized fields.
        /// </summary>
        static string Ref(Object target) => $"{{\"instanceID\":{target.GetInstanceID()}}}";

        // A scene listener as Unity loads it (event and inspector response), then injected by the scene's container.
        MonoBehaviour Listen(ScriptableObject vmEvent, EventReceiver receiver)
        {
            bool isVoid = vmEvent is VMEventVoid;
            var gameObject = new GameObject("Listener");
            MonoBehaviour listener = isVoid ? gameObject.AddComponent<VMEventVoidListener>() : gameObject.AddComponent<IntEventListener>();
            // The void listener calls OnRaised and the int listener calls OnValue, each with its
            // own m_Mode value.
            string call = $"{{\"m_Target\":{Ref(receiver)},\"m_MethodName\":\"{(isVoid ? "OnRaised" : "OnValue")}\",\"m_Mode\":{(isVoid ? 1 : 0)}}}";
            JsonUtility.FromJsonOverwrite($"{{\"VMEvent\":{Ref(vmEvent)},\"UnityEventResponse\":{{\"m_PersistentCalls\":{{\"m_Calls\":[{call}]}}}}}}", listener);
            // Injection happens after the serialized fields are set, in the same order as for a
            // listener that comes in with a scene.
            Container.Inject(listener);
            return listener;
        }

        /// <summary>
        /// The int event is always raised with 1, so a receiver's Calls simply counts the raises it
        /// got.
        /// </summary>
        static void Raise(ScriptableObject vmEvent)
        {
            if (vmEvent is VMEventVoid voidEvent)
            {
                voidEvent.Invoke();
            }
            else
            {
                ((IntEvent)vmEvent).Invoke(1);
            }
        }

        [Fact]
        public void EventsRaiseTheirHandlersAndPropagatedEventsToListeners()
        {
            var voidSource = Create<VMEventVoid>();
            var voidTarget = Create<VMEventVoid>();
            var intSource = Create<IntEvent>();
            var intTarget = Create<IntEvent>();
            // Each source forwards to one target. Only the targets have listeners, so receivers
            // are reached only through propagation.
            JsonUtility.FromJsonOverwrite($"{{\"EventsToPropagate\":[{Ref(voidTarget)}]}}", voidSource);
            JsonUtility.FromJsonOverwrite($"{{\"EventsToPropagate\":[{Ref(intTarget)}]}}", intSource);
            var voidReceiver = Receiver();
            var intReceiver = Receiver();
            Listen(voidTarget, voidReceiver);
            Listen(intTarget, intReceiver);
            int direct = 0;
            voidSource.Event += () => direct++;
            intSource.Event += value => direct += value;

            voidSource.Invoke();
            intSource.Invoke(5);

            // direct is 1 from the void handler plus 5 from the int handler, which gives 6.
            Assert.Equal(6, direct);
            Assert.Equal(1, voidReceiver.Calls);
            // The int value 5 is passed through propagation unchanged.
            Assert.Equal((1, 5), (intReceiver.Calls, intReceiver.Last));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ListenersStopWhenDestroyedReplacedUnloadedOrQuit(bool isVoid)
        {
            Host.SetScenes("EventsA", "EventsB");
            SceneManager.LoadSceneAsync("EventsA");
            Host.PlayFrame();
            ScriptableObject vmEvent = isVoid ? Create<VMEventVoid>() : Create<IntEvent>();
            var receivers = Enumerable.Range(0, 4).Select(_ => Receiver()).ToArray();
            // Four cases: receiver 0's listener is destroyed; receiver 1's listener is moved to
            // another event; receiver 2's listener object outlives the scene; receiver 3 listens
            // after EventsB loads.
            var destroyed = Listen(vmEvent, receivers[0]);
            var replaced = Listen(vmEvent, receivers[1]);
            var leftScene = Listen(vmEvent, receivers[2]);
            Object.DontDestroyOnLoad(leftScene);
            Object.Destroy(destroyed.gameObject);
            ScriptableObject newEvent = isVoid ? Create<VMEventVoid>() : Create<IntEvent>();
            if (replaced is VMEventVoidListener voidListener)
            {
                voidListener.Event = (VMEventVoid)newEvent;
            }
            else
            {
                ((IntEventListener)replaced).Event = (IntEvent)newEvent;
            }
            // Raised before the scene change, so only the moved listener counts it.
            Raise(newEvent);
            SceneManager.LoadSceneAsync("EventsB");
            Host.PlayFrame();
            Listen(vmEvent, receivers[3]);

            // The listener made while EventsA was active receives nothing after EventsB loads,
            // even though its object survived the load.
            Raise(vmEvent);
            Host.Quit();
            // After Host.Quit no listener responds, so receiver 3 stays at one call.
            Raise(vmEvent);

            Assert.Equal(new[] { 0, 1, 0, 1 }, receivers.Select(r => r.Calls));
        }

        [Fact]
        public void CleanupAllDropsHandlersOfDestroyedObjectsAndLogsEach()
        {
            var dead = new GameObject("Dead").AddComponent<EventReceiver>();
            var live = new GameObject("Live").AddComponent<EventReceiver>();
            var first = Create<VMEventVoid>("Cleanup");
            var second = Create<VMEventVoid>("Cleanup");
            var valued = Create<IntEvent>("Cleanup");
            var kept = Create<VMEventVoid>("Cleanup");
            first.Event += dead.OnRaised;
            second.Event += dead.OnRaised;
            valued.Event += dead.OnValue;
            kept.Event += live.OnRaised;
            // Three handlers belong to the destroyed receiver: two on void events and one on the
            // int event. The live receiver's handler is on a fourth event.
            Object.DestroyImmediate(dead.gameObject);
            using var log = new LogCapture();

            VMEventVoid.CleanupAll();
            IntEvent.CleanupAll();
            first.Invoke();
            second.Invoke();
            valued.Invoke(3);
            kept.Invoke();

            Assert.Equal((0, 1), (dead.Calls, live.Calls));
            // One error starting with "Cleanup" is logged per dropped handler: two void and one
            // int, three in all.
            Assert.Equal(3, log.Entries.Count(e => e.Type == LogType.Error && e.Message.StartsWith("Cleanup")));
        }
    }
}
