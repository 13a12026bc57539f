/*
 * Runs the coroutines behind Task objects. One hidden TaskManager object, made on the first
 * CreateTask and kept across scene loads, starts each TaskState's coroutine; the state steps the
 * wrapped enumerator itself, so it can hold it while paused, end it when stopped, and report the
 * finish through its Finished event.
 */
using System.Collections;
using UnityEngine;

public class TaskManager : MonoBehaviour
{
    private static TaskManager _instance;

    public class TaskState
    {
        public delegate void FinishedHandler(bool manual);

        /// <summary>
        /// Raised once each time a started coroutine ends: manual is true when Stop ended it.
        /// </summary>
        public event FinishedHandler Finished;

        private readonly IEnumerator _coroutine;
        private bool _running;
        private bool _paused;
        private bool _stopped;

        public bool Running { get { return _running; } }
        public bool Paused { get { return _paused; } }

        public TaskState(IEnumerator coroutine)
        {
            _coroutine = coroutine;
        }

        public void Pause()
        {
            _paused = true;
        }

        public void Unpause()
        {
            _paused = false;
        }

        /// <summary>
        /// Does nothing while the coroutine is already running.
        /// </summary>
        public void Start()
        {
            if (_running)
            {
                return;
            }

            _running = true;
            _stopped = false;
            _instance.StartCoroutine(Run());
        }

        /// <summary>
        /// The coroutine ends at its next step, and Finished is then raised with manual true.
        /// </summary>
        public void Stop()
        {
            if (!_running)
            {
                return;
            }

            _stopped = true;
            _running = false;
        }

        private IEnumerator Run()
        {
            while (_running)
            {
                if (_paused)
                {
                    yield return null;
                }
                else if (_coroutine != null && _coroutine.MoveNext())
                {
                    yield return _coroutine.Current;
                }
                else
                {
                    _running = false;
                }
            }

            FinishedHandler handler = Finished;
            if (handler != null)
            {
                handler(_stopped);
            }
        }
    }

    /// <summary>
    /// Makes a state for the coroutine without starting it.
    /// </summary>
    public static TaskState CreateTask(IEnumerator coroutine)
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("TaskManager");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<TaskManager>();
        }
        return new TaskState(coroutine);
    }
}
