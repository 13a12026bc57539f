/// <summary>
/// Lets a component report whether pausing is allowed right now.
/// </summary>
public interface ICanPauseChecker
{
    bool CanPause();
}
