/*
 * Turns arrow keys and touches into the Left, Right and Launch flags that other code reads from
 * this singleton. While the game reports being on a platform, a press sets Launch; otherwise it
 * steers on that side, gated by LeftEnabled and RightEnabled. A release clears that side and
 * Launch. Touches on the left half of the screen drive Left and those on the right drive Right,
 * each tracked by finger id until that finger is gone.
 */
using UnityEngine;

public class GameInput : SingletonMonoBehaviour<GameInput>
{
    [System.NonSerialized]
    public bool							Left;
    [System.NonSerialized]
    public bool							Right;
    [System.NonSerialized]
    public bool							Launch;

    [System.NonSerialized]
    public bool							Enabled = true;
    [System.NonSerialized]
    public bool							LeftEnabled = true;
    [System.NonSerialized]
    public bool							RightEnabled = true;

    /// <summary>
    /// A value of -1 means no finger is tracked. Starting at 0, the first frame that lacks finger 0
    /// calls LeftUp and RightUp once.
    /// </summary>
    [System.NonSerialized]
    public int							LeftTouchId	= 0;
    [System.NonSerialized]
    public int							RightTouchId= 0;

    /// <summary>
    /// Stays 1 outside the editor, since only the editor branch below changes it.
    /// </summary>
    [System.NonSerialized]
    public float						LeftPressure = 1.0f;
    [System.NonSerialized]
    public float						RightPressure = 1.0f;

    KeyCode[] LeftKeys = new KeyCode[] {
        KeyCode.LeftArrow
    };
    KeyCode[] RightKeys = new KeyCode[] {
        KeyCode.RightArrow
    };

    string[] ModifierKeys = new string[] {
        "q", "w", "e", "r"
    };

    void LeftDown()
    {
        if (Game.Instance.OnPlatform)
            Launch = true;
        else
            Left = LeftEnabled;
    }
    void RightDown()
    {
        if (Game.Instance.OnPlatform)
            Launch = true;
        else
            Right = RightEnabled;
    }
    void LeftUp()
    {
        Left = false;
        Launch = false;
    }
    void RightUp()
    {
        Right = false;
        Launch = false;
    }
    #region Logic
    void Update() {
        // While disabled, all three flags are cleared on every frame.
        if (!Enabled) {
            Left = false;
            Right = false;
            Launch = false;
            return;
        }

        if (Application.isEditor) {
            // Each held q, w, e or r key adds 0.25, so two held keys give 1.5 and all four give 2.
            float defaultValue = 1f;
            float valueToAdd = 0;
            for (int i = 0; i < ModifierKeys.Length; i++) {
                if (Input.GetKey(ModifierKeys[i])) {
                    valueToAdd += .25f;
                }
            }
            LeftPressure = RightPressure = defaultValue + valueToAdd;
        }

        // Presses are handled before releases, so if a key goes down and up in the same frame the
        // flags end up false.
        for (int i = 0; i < RightKeys.Length; i++)
            if (Input.GetKeyDown(RightKeys[i])) {
                RightDown();
                break;	
            }

        for (int i = 0; i < LeftKeys.Length; i++)
            if (Input.GetKeyDown(LeftKeys[i])) {
                LeftDown();
                break;	
            }

        for (int i = 0; i < RightKeys.Length; i++)
            if (Input.GetKeyUp(RightKeys[i])) {
                RightUp();
                break;	
            }

        for (int i = 0; i < LeftKeys.Length; i++)
            if (Input.GetKeyUp(LeftKeys[i])) {
                LeftUp();
                break;	
            }

        bool	LeftFound = false, RightFound = false;
        for (int i = 0; i < Input.touchCount; i++){
            Touch	Touch = Input.GetTouch (i);
            // On Android with a known dpi, new touches within 0.03 inch of the right or top edge
            // are ignored; touch y counts up from the bottom.
            bool	NearEdge = Screen.dpi > 0 && Application.platform == RuntimePlatform.Android && 
                (Touch.position.x > Screen.width - 0.03f * Screen.dpi ||
                    Touch.position.y > Screen.height - 0.03f * Screen.dpi);
            // Only new touches that are not over a GUI view start a press.
            if (Touch.phase == TouchPhase.Began && 
                Gui.Instance.FindViewInPosition(Touch.position) == null && !NearEdge) {
                if (Touch.position.x < Screen.width/2) {
                    LeftTouchId = Touch.fingerId;
                    LeftFound = true;
                    LeftDown();
                } else {
                    RightTouchId = Touch.fingerId;
                    RightFound = true;
                    RightDown();
                }
            }
            // A tracked finger that is still present keeps its side held.
            LeftFound	= LeftFound	||	Touch.fingerId == LeftTouchId;
            RightFound	= RightFound||	Touch.fingerId == RightTouchId;
        }
        // When the tracked finger is gone, its side is released once and the id becomes -1, so
        // keyboard input is not released again on later frames.
        if (!LeftFound && LeftTouchId >= 0) {
            LeftTouchId	= -1;
            LeftUp();
        }
        if (!RightFound&& RightTouchId >= 0) {
            RightTouchId= -1;
            RightUp();
        }
    }
    #endregion
}
