/*
 * Queues actions from any thread under a shared lock and runs them in first-in, first-out order
 * whenever Update drains the queue. RunOnUnityThread wraps an action, enqueues it and blocks its
 * caller until a later Update has run it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace PublishingSDK
{
    class Dispatcher
    {
        private static Queue<Action> s_events = new Queue<Action>();
        private static UnityEngine.Object s_lock = new UnityEngine.Object();

        internal static void Enqueue(Action e)
        {
            lock (s_lock)
            {
                s_events.Enqueue(e);
            }
        }

        // Use this method to run code which needs to be done in the main unity thread
        internal static void RunOnUnityThread(Action e)
        {
            bool hasFinished = false;

            Dispatcher.Enqueue(() => {
                e();

                hasFinished = true;
            });

            while(!hasFinished) {
                Thread.Sleep(100);
            }
        }

        private static Action Dequeue()
        {
            lock (s_lock)
            {
                if (s_events.Count > 0)
                    return s_events.Dequeue();
            }
            return null;
        }

        internal static void Update()
        {
            Action e;
            // The lock is held only while dequeuing, so actions run unlocked, and any action an
            // action enqueues is still run in this same call.
            while ((e = Dequeue()) != null)
            {
                e();
            }
        }
    }
}
