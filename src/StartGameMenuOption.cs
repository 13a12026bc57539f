/// <summary>
/// Menu button whose help text is built on each request from the saved game mode instead of loaded
/// from a file.
/// </summary>
public class StartGameMenuOption : MenuButton
{
    protected override void StoreHelpText()
    {
        
    }

    public override string GetHelpText()
    {
        var mode = SaveDataManager.Instance.GetGameSettings().gameMode ==
                   GameMode.EnterRiff ? "WRITE" : "PICK";
        return $"INICIAR UNA PARTIDA DE {mode}-A-RIFF.";
    }
}
