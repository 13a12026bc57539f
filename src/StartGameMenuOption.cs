public class StartGameMenuOption : MenuButton
{
    protected override void StoreHelpText()
    {
        
    }

    public override string GetHelpText()
    {
        var mode = SaveDataManager.Instance.GetGameSettings().gameMode ==
                   GameSettings.GameMode.Country_Mode ? "WRITE" : "PICK";
        return $"INICIAR UNA PARTIDA DE {mode}-A-RIFF.";
    }
}
