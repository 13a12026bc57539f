/*
 * Checks that Task drives a coroutine over engine frames, can pause and resume it, and reports the
 * end through Finished. The flag that Finished passes is false when the coroutine ran out by
 * itself and true after Stop. Count's one-element array lets the test watch progress, because an
 * iterator can't take a ref parameter.
 */
using System.Collections;
using UnityEngine;
using Xunit;

public class TaskTests
{
    public TaskTests() { Engine.Reset(); }

    private static IEnumerator Count(int[] counter, int steps)
    {
        for (int i = 0; i < steps; i++)
        {
            counter[0]++;
            yield return null;
        }
    }

    [Fact]
    public void ARunningTaskReportsItsOwnFinish()
    {
        var counter = new int[1];
        bool? manual = null;
        var task = new Task(Count(counter, 3));
        task.Finished += m => manual = m;

        // Three steps finish within the one second allowed, so manual is set well before the
        // limit.
        Assert.True(Engine.RunUntil(() => manual != null, 1f));
        Assert.Equal(3, counter[0]);
        Assert.False(manual);
        Assert.False(task.Running);
    }

    [Fact]
    public void PauseHoldsTheCoroutineAndStopFinishesItByHand()
    {
        var counter = new int[1];
        bool? manual = null;
        var task = new Task(Count(counter, 1000));
        task.Finished += m => manual = m;
        Engine.RunFrames(3);
        task.Pause();
        // The count taken right after Pause must not change over the five held frames.
        int held = counter[0];
        Engine.RunFrames(5);
        Assert.Equal(held, counter[0]);
        Assert.True(task.Paused);

        task.Unpause();
        Engine.RunFrames(2);
        Assert.True(counter[0] > held);

        task.Stop();
        Engine.RunFrames(2);
        Assert.True(manual);
        Assert.False(task.Running);
    }
}
