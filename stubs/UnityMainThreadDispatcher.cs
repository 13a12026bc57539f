// Stand-in for the UnityMainThreadDispatcher helper script: work handed over from any thread runs on the main thread,
// as a coroutine started in the dispatcher's next Update.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    static UnityMainThreadDispatcher s_Instance;
    static readonly Queue<IEnumerator> s_Queue = new Queue<IEnumerator>();

    /// <summary>The dispatcher, made (and kept across scenes) if there is none.</summary>
    public static UnityMainThreadDispatcher Instance()
    {
        if (s_Instance == null) new GameObject("UnityMainThreadDispatcher").AddComponent<UnityMainThreadDispatcher>();
        return s_Instance;
    }

    // One made while the engine tore everything down (a destroyed object asking for it) goes too.
    static UnityMainThreadDispatcher() { Engine.Resetting += () => { if (s_Instance != null) DestroyImmediate(s_Instance.gameObject); s_Instance = null; }; }

    void Awake()
    {
        if (s_Instance == null) { s_Instance = this; DontDestroyOnLoad(gameObject); }
    }

    void OnDestroy()
    {
        if (s_Instance != this) return;
        s_Instance = null;
        lock (s_Queue) s_Queue.Clear();
    }

    public void Enqueue(IEnumerator action)
    {
        lock (s_Queue) s_Queue.Enqueue(action);
    }

    public void Enqueue(Action action) => Enqueue(Run(action));

    static IEnumerator Run(Action action)
    {
        action();
        yield return null;
    }

    void Update()
    {
        IEnumerator[] work;
        lock (s_Queue)
        {
            work = s_Queue.ToArray();
            s_Queue.Clear();
        }
        foreach (var action in work) StartCoroutine(action);
    }
}
