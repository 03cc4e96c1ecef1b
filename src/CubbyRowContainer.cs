/*
 * Toggles one row's scrolling background, which is hidden at Start and switched on by
 * CubbyController while it scrolls.
 */
using UnityEngine;

public class CubbyRowContainer : MonoBehaviour {

    [SerializeField]
    private GameObject scrollingBackground = null;
	
   void Start()
   {
       scrollingBackground.SetActive(false);
   }
   public void ShowScrollingBackground(bool show = true)
   {
       scrollingBackground.SetActive(show);
   }
}
