/*
 * Gives a coroutine a handle that can start, stop, pause and resume it, passing each call to a
 * state object made by TaskManager and relaying that object's finish as this class's Finished
 * event.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// A task that can be run in parallel with other tasks, and stopped and paused.
/// </summary>
public class Task
{
	public delegate void FinishedHandler(bool manual);
	private TaskManager.TaskState task;
  
	/// <summary>
	/// Both flags are read live from the state object, so they change as soon as it updates them.
	/// </summary>
	public bool Running { get { return task.Running; } }
	public bool Paused { get { return task.Paused; } }

	/// <summary>
	/// A Finished event is triggered either by the task stopping on its own, or by calling the `stop` method.
	/// This can be handy if you need to clean up resources used by the instance you're waiting on, for example.
	/// </summary>
	public event FinishedHandler Finished;

    /// <summary>
    /// Create a new Task and optionally start it.
    /// </summary>
    /// <param name="c">The coroutine to create a task for</param>
    /// <param name="autoStart">True if the task is automatically started (default: true)</param>
	public Task(IEnumerator c, bool autoStart = true)
	{
		task = TaskManager.CreateTask(c);
		// Subscribed before the optional Start, so the finish is relayed even for a coroutine
		// started at once.
		task.Finished += TaskFinished;
	
		if (autoStart)
			Start();
	}
	
	/// <summary>
	/// Starts the task.  Does nothing if the coroutine is already running.
	/// </summary>
	public void Start()
	{
		task.Start();
	}
	
	/// <summary>
	/// Stops the task if it is running.
	/// </summary>
	public void Stop()
	{
		task.Stop();
	}
	
	/// <summary>
	/// Halts the task until it is unpaused again.
	/// Used for the pausing the coroutine wrapped by the task.
	/// </summary>
	public void Pause()
	{
		task.Pause();
	}
	
	/// <summary>
	/// If the task is paused, this resumes the execution of the coroutine wrapped by the task.
	/// </summary>
	public void Unpause()
	{
		task.Unpause();
	}
	
	/// <summary>
	/// Handles a finished event of a <see cref="Task"/>.
	/// This is bubbled to subscriber of the <see cref="Task"/> class.
	/// </summary>
	/// <param name="manual">True if the finish was initiated by a the task's stop method.</param>
	void TaskFinished(bool manual)
	{
		// With no subscribers the finish is dropped; subscribers are called in the order they were
		// added.
		if (Finished != null) Finished(manual);
	}
}
