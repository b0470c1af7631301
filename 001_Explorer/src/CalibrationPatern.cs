using UnityEngine;

/**
 * @class CalibrationPatern
 * @brief provides a dummy scene that can be used to calibrate Omnity
 **/
public static class CalibrationPatern
{
    /// <summary>
    /// Normal is the plain view; Level1 to Level5 match the Grid 1 to Grid 5 buttons below.
    /// </summary>
    public enum Pattern
    {
        Normal,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5
    }

    public static void SetScaleALL(Pattern p)
    {
        switch (p)
        {
            case Pattern.Normal:
                break;
            case Pattern.Level1:
            case Pattern.Level2:
            case Pattern.Level3:
            case Pattern.Level4:
            case Pattern.Level5:
                break;
            default:
                break;
        }
    }

    /* Call this function from a GUI to modify pattern */
    private static void DrawGUI()
    {
        // GUILayout calls are only valid inside OnGUI, and each button returns true only for its
        // own click, so one call sets at most one level.
        if (GUILayout.Button("Normal"))
            SetScaleALL(Pattern.Normal);
        if (GUILayout.Button("Grid 1"))
            SetScaleALL(Pattern.Level1);
        if (GUILayout.Button("Grid 2"))
            SetScaleALL(Pattern.Level2);
        if (GUILayout.Button("Grid 3"))
            SetScaleALL(Pattern.Level3);
        if (GUILayout.Button("Grid 4"))
            SetScaleALL(Pattern.Level4);
        if (GUILayout.Button("Grid 5"))
            SetScaleALL(Pattern.Level5);
    }
}
