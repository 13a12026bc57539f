/*
 * Base for options sub-menus: it holds a header and a button group, and caches the visible text
 * and image graphics below it so that a whole sub-menu can be faded by setting one alpha.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsSubMenu : MonoBehaviour
{
    [SerializeField]
    protected TMP_Text _header;
    [SerializeField]
    protected MenuButtonGroup _menuGroup;

    private List<Graphic> _graphics;
    
    protected virtual void Awake()
    {
        StoreGraphics();
    }

    public void SetHeaderColor(Color c)
    {
        _header.color = c;
    }

    protected void StoreGraphics(bool forceRefresh = false)
    {
        // Caches only once; Awake fills the cache, and later calls rebuild it only when
        // forceRefresh is true.
        if (_graphics == null || forceRefresh)
        {
            _graphics = GetAlphaChangingGraphics(gameObject);
        }
    }
    
    private List<Graphic> GetAlphaChangingGraphics(GameObject obj)
    {
        var graphics = new List<Graphic>(obj.GetComponentsInChildren<TMP_Text>());
        graphics.AddRange(obj.GetComponentsInChildren<Image>());
        // Inactive children are skipped, and graphics that are already fully transparent are
        // dropped, so fading never reveals them.
        return graphics.Where(x => x.color.a > 0).ToList();
    }

    protected void AddColorChangingGraphics(Graphic[] graphics)
    {
        StoreGraphics();
        _graphics.AddRange(graphics);
    }

    public void SetAlpha(float alpha)
    {
        StoreGraphics();
        _graphics.SetAlpha(alpha);
    }

    public void SetMenuEnabled(bool enabled)
    {
        _menuGroup.enabled = enabled;
    }
    
    public void UpdateDisplay()
    {
        _menuGroup.UpdateDisplay();
    }

    public virtual void PrepareForOpening(int selected = 0)
    {
        _menuGroup.UpdateSelected(selected);
    }
    
    protected void ResetHelpText()
    {
        _menuGroup.ResetHelpText();
    }
}
