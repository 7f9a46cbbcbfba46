/*
 * Keeps a last-in-first-out stack of back handlers and, from a coroutine started in DoInit, pops
 * and runs the most recently mapped one when Escape is pressed. DoInit must run before
 * MapBackButton or ClearBackActions, because the stack is only created there; PopLast checks for a
 * missing stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using quarefen.core;

namespace quarefen.services
{
    public class BackButtonService : Service
    {
        Stack<Action> backActions;

        protected override void DoInit()
        {
            backActions = new Stack<Action>();
            agent.StartCoroutine(UpdateCoroutine());
        }

        public void MapBackButton(Action onBack)
        {
            backActions.Push(onBack);
        }

        public void PopLast()
        {
            if (backActions != null && backActions.Count > 0)
            {
                backActions.Pop();
            }
        }

        public void ClearBackActions()
        {
            backActions.Clear();
        }

        IEnumerator UpdateCoroutine()
        {
            while (true)
            {
                // Yielding first makes the key check run once per frame, starting on the frame
                // after DoInit.
                yield return true;
                // If onBack mapping is not empty and the back button is pressed
                if (Input.GetKeyDown(KeyCode.Escape) && backActions.Count > 0)
                {
                    // Pop and trigger last mapped action
                    Action onBack = backActions.Pop();
                    if (onBack != null)
                    {
                        onBack();
                    }
                }
            }
        }
    }
}
