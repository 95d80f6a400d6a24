using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs coroutines through the given starter, at most maxActive at a time. The others wait in
/// order and start as running ones finish.
/// </summary>
public class CoroutineQueue
{
    private int maxActive;
    private int active;
    private Func<IEnumerator, Coroutine> coroutineStarter;
    private Queue<IEnumerator> waiting = new Queue<IEnumerator>();

    public CoroutineQueue(int maxActive, Func<IEnumerator, Coroutine> coroutineStarter)
    {
        this.maxActive = maxActive;
        this.coroutineStarter = coroutineStarter;
    }

    public void Run(IEnumerator coroutine)
    {
        if (active < maxActive)
        {
            active++;
            coroutineStarter(Wrap(coroutine));
        }
        else
        {
            waiting.Enqueue(coroutine);
        }
    }

    private IEnumerator Wrap(IEnumerator coroutine)
    {
        while (coroutine.MoveNext())
        {
            yield return coroutine.Current;
        }
        active--;
        if (waiting.Count > 0)
        {
            Run(waiting.Dequeue());
        }
    }
}
