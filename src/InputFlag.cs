/*
 * Treats several keys as one input: SetFlags latches Start and End when any key goes down or up,
 * and the caller clears them with ResetFlags after reading.
 */
using UnityEngine;

public class InputFlag
{
    public bool Start;
    public bool Update;
    public bool End;

    private KeyCode[] _keyCodes;
    private int keyCodeLength;

    /// <summary>
    /// An empty key list leaves every flag false.
    /// </summary>
    public InputFlag(params KeyCode[] keyCodes)
    {
        _keyCodes = keyCodes;
        keyCodeLength = keyCodes.Length;
    }

    public void SetFlags()
    {
        for (int i = 0; i < keyCodeLength; i++)
        {
            if(Input.GetKeyDown(_keyCodes[i]))
            {
                Start = true;
                break;
            }
        }
        // Unlike Start and End, Update is recomputed on each call and is true only while some key
        // is held.
        Update = false;
        for (int i = 0; i < keyCodeLength; i++)
        {
            if (Input.GetKey(_keyCodes[i]))
            {
                Update = true;
                break;
            }
        }

        for (int i = 0; i < keyCodeLength; i++)
        {
            if (Input.GetKeyUp(_keyCodes[i]))
            {
                End = true;
                break;
            }
        }
    }

    public void ResetFlags()
    {
        Start = false;
        End = false;
    }
}
