/*
 * Offers static checks for three joystick buttons, each logging a message when its button was
 * pressed this frame; the component's own Start and Update do nothing.
 */
using UnityEngine;

public class JOYSTICK : MonoBehaviour
{
    public JOYSTICK()
    {
    }
    // Use this for initialization
    // ReSharper disable UnusedMember.Local
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
    // ReSharper restore UnusedMember.Local

    public static bool XBOX_X_Down()
    {
        // GetKeyDown is true only on the frame the button goes down, so these checks need to be
        // called every frame, for example from an Update method.
        bool XBOX_X = Input.GetKeyDown("joystick button 2");
        if (XBOX_X)
        {
            Debug.Log("x");
        }

        return XBOX_X;
    }

    public static bool XBOX_ShoulderL_Down()
    {
        bool XBOX_ShoulderL = Input.GetKeyDown("joystick button 4");
        if (XBOX_ShoulderL)
        {
            Debug.Log("XBOX_ShoulderL_Down");
        }

        return XBOX_ShoulderL;
    }

    public static bool XBOX_ShoulderR_Down()
    {
        bool XBOX_ShoulderR = Input.GetKeyDown("joystick button 5");
        if (XBOX_ShoulderR)
        {
            Debug.Log("XBOX_ShoulderR_Down");
        }

        return XBOX_ShoulderR;
    }
}
