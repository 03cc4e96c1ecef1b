/*
 * Shows and hides the wand by turning its GameObject on or off, and sets its fill level. Clicking
 * the wand ends the mode. Static methods reach the single instance set in Start, and the wand
 * starts hidden.
 */
using UnityEngine;

public class ToadsFairyWandController : MonoBehaviour
{
    static ToadsFairyWandController _singleton = null;

    [SerializeField]
    Transform _wandFillLayer;

    void Start()
    {
        _singleton = this;
        
        ShowWand(false);
    }

    void OnDestroy()
    {
        _singleton = null;
    }

    void OnMouseUpAsButton()
    {
        if (!DataManager.Instance.GameIsPaused)             // Prevents Fairymode from ending when clicking the arcade banner help buttons.
            ToadsController.SwitchGameMode(false);
    }

    /// <summary>
    /// The value is used directly as the fill layer's vertical scale, so 1 means full height and
    /// 0.5 means half.
    /// </summary>
    public static void SetFillAmount(float percentage)
    {
        Vector3 tempScale = _singleton._wandFillLayer.localScale;
        tempScale.y = percentage;
        _singleton._wandFillLayer.localScale = tempScale;
    }

    public static void ShowWand(bool isShown)
    {
        _singleton.gameObject.SetActive(isShown);
    }
}
