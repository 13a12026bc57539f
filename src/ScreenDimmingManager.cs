/*
 * A lazily created singleton that forwards sleep and activity calls to an inner implementation.
 * The constructor always installs the no-op one, so every call does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public interface IScreenDimmingManager
{
    void AllowSleep();
    void PreventSleep();
    void ReportUserActivity();
}

public class ScreenDimmingManager : IScreenDimmingManager
{
    private static ScreenDimmingManager _instance;
        
    private IScreenDimmingManager _manager;

    private ScreenDimmingManager()
    {
        _manager = new NoopScreenDimmingManager();
    }

    /// <summary>
    /// Created on first access and then kept for the rest of the run.
    /// </summary>
    public static ScreenDimmingManager Instance => _instance ?? (_instance = new ScreenDimmingManager());
    
    public void AllowSleep()
    {
        _manager.AllowSleep();
    }
    
    public void PreventSleep()
    {
        _manager.PreventSleep();
    }
    
    public void ReportUserActivity()
    {
        _manager.ReportUserActivity();
    }
}

/// <summary>
/// An empty implementation, used by the constructor as the inner target.
/// </summary>
class NoopScreenDimmingManager : IScreenDimmingManager
{
    public void AllowSleep()
    {
    }
    
    public void PreventSleep()
    {
    }
    
    public void ReportUserActivity()
    {
    }
}
