/*
 * Narrows the stored text components to the title text alone, after the base class has collected
 * them.
 */
using TMPro;

public class MainMenuOptionsButton : MenuButton
{
    protected override void StoreComponents()
    {
        base.StoreComponents();
        _text = new TMP_Text[] { GetTitleText() };
    }
}
