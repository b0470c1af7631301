using System.Collections;
using UnityEngine;

/**
 * @class GUIPositioner
 * @brief Use this component on the camera to handle changes in the GUI Window size/position
 **/
public class GUIPositioner : MonoBehaviour
{
    private void Awake()
    {
        if (!Application.isEditor)
        {
            Omnity.onReloadEndCallbackPriority.AddLoaderFunction(1800, CoroutineLoader); //after display inits
        }
        // The component removes itself at once. CoroutineLoader reads no instance fields and only
        // calls the static ResizeOmniGUI.
        Destroy(this);
    }

    private IEnumerator CoroutineLoader(Omnity anOmnity)
    {
        ResizeOmniGUI(anOmnity);
        yield break;
    }

    /** @fn ResizeOmniGUI
     *  @brief adjusts the size of the window according to which slice the program 
     * is runnign on. 
     */
    public static void ResizeOmniGUI(Omnity o)
    {
        Debug.Log("setting omnity position... experimental.");

        // The hint's y is measured from the bottom, but GUI rects measure from the top. With
        // y=0.5, height=0.5 and a 1080 screen, top is (1-0.5-0.5)*1080=0, the upper half.
        o.myOmnityGUI.windowRect = new Rect(o.windowInfo.GUIViewportPositionHint.x * Screen.width,
        (1.0f - o.windowInfo.GUIViewportPositionHint.height - o.windowInfo.GUIViewportPositionHint.y) * Screen.height,
        o.windowInfo.GUIViewportPositionHint.width * Screen.width,
        o.windowInfo.GUIViewportPositionHint.height * Screen.height);
    }

    void Update()
    {
    }
}
