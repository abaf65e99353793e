// Stand-in for the Unity engine: UnityEngine.Physics2D's step, which moves bodies and reports contacts.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Physics2D
    {
        private sealed class Contact
        {
            public Collider2D A;
            public Collider2D B;
            public bool IsTrigger;
        }

        private sealed class Receiver
        {
            public MethodInfo Method;
            public bool TakesArgument;
        }

        private sealed class Receivers
        {
            public MonoBehaviour[] Behaviours;
            public int Mask;
        }

        private const int Enter = 0;
        private const int Stay = 1;
        private const int Exit = 2;

        private static readonly string[] s_messageNames =
        {
            "OnTriggerEnter2D", "OnTriggerStay2D", "OnTriggerExit2D",
            "OnCollisionEnter2D", "OnCollisionStay2D", "OnCollisionExit2D"
        };

        private static Dictionary<long, Contact> s_contacts = new Dictionary<long, Contact>();
        private static Dictionary<long, Contact> s_nextContacts = new Dictionary<long, Contact>();
        private static readonly List<(Contact contact, int kind)> s_events = new List<(Contact, int)>();
        private static readonly List<Collider2D> s_pairCandidates = new List<Collider2D>();
        private static readonly Dictionary<Type, Receiver[]> s_methodCache = new Dictionary<Type, Receiver[]>();
        private static readonly Dictionary<GameObject, Receivers> s_receivers =
            new Dictionary<GameObject, Receivers>(ReferenceEqualityComparer.Instance);
        private static bool s_simulating;

        /// <summary>
        /// One physics step: moves the bodies (MovePosition, else velocity and, for dynamic bodies,
        /// gravity), re-reads the shapes, then sends the trigger and collision messages for contacts that
        /// began, go on or ended. Returns false when the step is not positive or a step is running.
        /// </summary>
        public static bool Simulate(float step)
        {
            if (!(step > 0f) || s_simulating) return false;
            s_simulating = true;
            try
            {
                MoveBodies(step);
                FullSync();
                FindContacts();
                // Contacts are found after the bodies have moved and are only turned into
                // messages. Nothing in this method uses them to push solid bodies apart, as
                // Unity's solver does.
                SendContactMessages();
            }
            finally
            {
                s_simulating = false;
            }
            return true;
        }

        private static void MoveBodies(float step)
        {
            var g = gravity;
            var kept = 0;
            for (var i = 0; i < s_bodies.Count; i++)
            {
                var body = s_bodies[i];
                if (body == null) continue;
                s_bodies[kept++] = body;
                if (body.IsLive()) body.Step(step, g);
            }
            s_bodies.RemoveRange(kept, s_bodies.Count - kept);
        }

        private static void FindContacts()
        {
            s_nextContacts.Clear();
            for (var i = 0; i < s_colliders.Count; i++)
            {
                var c = s_colliders[i];
                var body = c.Body;
                if (!c.InHash || body == null || !body.simulated || !c.IsLive()) continue;
                var s = c.Shape;
                Gather(s.MinX, s.MinY, s.MaxX, s.MaxY, s_pairCandidates);
                for (var j = 0; j < s_pairCandidates.Count; j++)
                {
                    var o = s_pairCandidates[j];
                    if (ReferenceEquals(o, c)) continue;
                    var other = o.Body;
                    if (other != null && !other.simulated) continue;
                    if (other != null)
                    {
                        // A pair of bodies is looked at once, from its lower serial; colliders of one body never touch.
                        if (ReferenceEquals(other, body) || o.Serial < c.Serial) continue;
                    }
                    if (!Touches(c, body, o, other)) continue;
                    var trigger = c.isTrigger || o.isTrigger;
                    if (!trigger && !Collides(body, other)) continue;
                    var first = c.Serial < o.Serial ? c : o;
                    var second = ReferenceEquals(first, c) ? o : c;
                    s_nextContacts[PairKey(first, second)] = new Contact { A = first, B = second, IsTrigger = trigger };
                }
            }

            s_events.Clear();
            foreach (var pair in s_nextContacts)
            {
                if (s_contacts.TryGetValue(pair.Key, out var previous))
                {
                    if (previous.IsTrigger == pair.Value.IsTrigger)
                    {
                        s_events.Add((pair.Value, Stay));
                        continue;
                    }
                    s_events.Add((previous, Exit));
                }
                s_events.Add((pair.Value, Enter));
            }
            foreach (var pair in s_contacts)
            {
                if (!s_nextContacts.ContainsKey(pair.Key)) s_events.Add((pair.Value, Exit));
            }
            var swap = s_contacts;
            s_contacts = s_nextContacts;
            s_nextContacts = swap;
        }

        private static long PairKey(Collider2D a, Collider2D b) => ((long)a.Serial << 32) | (uint)b.Serial;

        private static bool Touches(Collider2D c, Rigidbody2D body, Collider2D o, Rigidbody2D other)
        {
            // Two static bodies (or a static body and a bare collider) never make contacts.
            if (body.bodyType == RigidbodyType2D.Static && (other == null || other.bodyType == RigidbodyType2D.Static))
            {
                return false;
            }
            return o.IsLive() && c.Shape.Overlaps(o.Shape);
        }

        /// <summary>Solid contacts need a dynamic body, or a kinematic one asking for full kinematic contacts.</summary>
        private static bool Collides(Rigidbody2D a, Rigidbody2D b)
        {
            return IsDynamicOrFull(a) || (b != null && IsDynamicOrFull(b));
        }

        private static bool IsDynamicOrFull(Rigidbody2D body)
        {
            return body.bodyType == RigidbodyType2D.Dynamic
                || (body.bodyType == RigidbodyType2D.Kinematic && body.useFullKinematicContacts);
        }

        private static void SendContactMessages()
        {
            s_receivers.Clear();
            for (var i = 0; i < s_events.Count; i++)
            {
                var (contact, kind) = s_events[i];
                if (contact.IsTrigger)
                {
                    SendToSide(contact.A, kind, contact.B);
                    SendToSide(contact.B, kind, contact.A);
                }
                else
                {
                    SendToSide(contact.A, 3 + kind, MakeCollision(contact.A, contact.B));
                    SendToSide(contact.B, 3 + kind, MakeCollision(contact.B, contact.A));
                }
            }
            s_events.Clear();
            s_receivers.Clear();
        }

        private static Collision2D MakeCollision(Collider2D self, Collider2D other)
        {
            var selfBody = self != null ? self.Body : null;
            var otherBody = other != null ? other.Body : null;
            var selfVelocity = selfBody != null ? selfBody.velocity : Vector2.zero;
            var otherVelocity = otherBody != null ? otherBody.velocity : Vector2.zero;
            return new Collision2D
            {
                collider = other != null ? other : null,
                otherCollider = self != null ? self : null,
                rigidbody = otherBody,
                otherRigidbody = selfBody,
                relativeVelocity = otherVelocity - selfVelocity
            };
        }

        /// <summary>Sends the message to the collider's GameObject and, when elsewhere, its body's.</summary>
        private static void SendToSide(Collider2D self, int message, object argument)
        {
            if (self == null) return;
            var go = self.gameObject;
            if (go == null) return;
            if (argument is Collider2D other && other == null) argument = null;
            SendToGameObject(go, message, argument);
            var body = self.Body;
            if (body != null)
            {
                var bodyObject = body.gameObject;
                if (bodyObject != null && !ReferenceEquals(bodyObject, go)) SendToGameObject(bodyObject, message, argument);
            }
        }

        private static void SendToGameObject(GameObject go, int message, object argument)
        {
            if (!s_receivers.TryGetValue(go, out var receivers))
            {
                var behaviours = go.GetComponents<MonoBehaviour>();
                var mask = 0;
                foreach (var behaviour in behaviours)
                {
                    if (behaviour == null) continue;
                    var methods = MethodsOf(behaviour.GetType());
                    for (var m = 0; m < methods.Length; m++)
                    {
                        if (methods[m] != null) mask |= 1 << m;
                    }
                }
                receivers = new Receivers { Behaviours = behaviours, Mask = mask };
                s_receivers.Add(go, receivers);
            }
            if ((receivers.Mask & (1 << message)) == 0) return;

            // Messages reach disabled behaviours too, as in the engine.
            foreach (var behaviour in receivers.Behaviours)
            {
                if (behaviour == null) continue;
                var receiver = MethodsOf(behaviour.GetType())[message];
                if (receiver == null) continue;
                try
                {
                    receiver.Method.Invoke(behaviour, receiver.TakesArgument ? new[] { argument } : null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        private static Receiver[] MethodsOf(Type type)
        {
            if (s_methodCache.TryGetValue(type, out var methods)) return methods;
            methods = new Receiver[s_messageNames.Length];
            for (var i = 0; i < methods.Length; i++)
            {
                methods[i] = FindReceiver(type, s_messageNames[i], i < 3 ? typeof(Collider2D) : typeof(Collision2D));
            }
            s_methodCache.Add(type, methods);
            return methods;
        }

        /// <summary>The most derived instance method of that name taking the argument type or nothing (private too).</summary>
        private static Receiver FindReceiver(Type type, string name, Type argumentType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var withArgument = t.GetMethod(name, flags, null, new[] { argumentType }, null);
                if (withArgument != null) return new Receiver { Method = withArgument, TakesArgument = true };
                var without = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (without != null) return new Receiver { Method = without, TakesArgument = false };
            }
            return null;
        }
    }
}
