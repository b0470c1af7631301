/*
 * On Start, logs the display's current resolution and refresh rate. The branches that would force
 * 3840x2400 fullscreen at 120 Hz or a 30 frame-per-second target sit behind a local flag set to
 * false, so they run only if that flag is changed to true.
 */
using UnityEngine;

public class KeepFullscreen : MonoBehaviour
{
    public KeepFullscreen()
    {
    }
    // ReSharper disable UnusedMember.Local
    private void Start()
    {
        bool b = false;
        if (b)
        {
            Debug.Log("Attempting 3840, 2400, true, 120");
            // Asks for fullscreen at 3840 by 2400 and 120 Hz; the log that follows shows what the
            // display reports afterwards.
            Screen.SetResolution(3840, 2400, true, 120);
            Debug.Log("GOT " + Screen.currentResolution.width + "x" + Screen.currentResolution.height + "@" +
                      Screen.currentResolution.refreshRate);
        }
        else
        {
            Debug.Log("not setting res");
            Debug.Log("current" + Screen.currentResolution.width + "x" +Screen.currentResolution.height + "@" + Screen.currentResolution.refreshRate);
        }

        b = false;
        if (b)
        {
            int tartgetframerate = 30;
            Debug.Log("Set target frame rate " + tartgetframerate);
            // A target of 30 caps the frame rate Unity tries to render at.
            Application.targetFrameRate = tartgetframerate;
        }
        else
        {
            Debug.Log("not Set target frame rate ");
        }
    }
}
// ReSharper restore UnusedMember.Local
