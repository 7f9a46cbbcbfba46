/*
 * Takes a snapshot of Unity's four screen auto-rotate flags and the current orientation when
 * constructed, then lets callers restrict rotation to all, portrait-only or landscape-only, and
 * later write the snapshot back. Each lock sets the four flags and leaves the screen in
 * AutoRotation, so the device can still turn, but only among the allowed directions. The snapshot
 * is taken only in the constructor. An instance built while a lock is active would therefore
 * restore the locked state.
 */
using UnityEngine;

public class PublishingSDKOrientationHelper
{

    public enum Orientation
    {
        All,
        Portrait,
        Landscape
    }


    private bool m_autorotateToLandscapeLeft;
    private bool m_autorotateToLandscapeRight;
    private bool m_autorotateToPortrait;
    private bool m_autorotateToPortraitUpsideDown;
    private ScreenOrientation m_orientation;

    public PublishingSDKOrientationHelper()
    {
        m_autorotateToLandscapeLeft = Screen.autorotateToLandscapeLeft;
        m_autorotateToLandscapeRight = Screen.autorotateToLandscapeRight;
        m_autorotateToPortrait = Screen.autorotateToPortrait;
        m_autorotateToPortraitUpsideDown = Screen.autorotateToPortraitUpsideDown;
        // An auto-rotating start is restored as AutoRotation. Otherwise only the width/height
        // ratio is checked, so a landscape start is always restored as LandscapeLeft, and a
        // square screen as Portrait.
        if (Screen.orientation == ScreenOrientation.AutoRotation)
        {
            m_orientation = ScreenOrientation.AutoRotation;
        } else if (Screen.width > Screen.height)
        {
            m_orientation = ScreenOrientation.LandscapeLeft;
        } else
        {
            m_orientation = ScreenOrientation.Portrait;
        }
    }

    /// <summary>
    /// Values outside the three enum members match no case, so an out-of-range cast integer leaves
    /// the screen untouched.
    /// </summary>
    public void LockOrientation(Orientation val)
    {
        switch(val)
        {
            case Orientation.All:
                LockAll();
                break;
            case Orientation.Portrait:
                LockPortrait();
                break;
            case Orientation.Landscape:
                LockLandscape();
                break;
        }
    }

    /// <summary>
    /// Always writes back the constructor's snapshot, so repeated calls give the same result. The
    /// flags are restored before the orientation.
    /// </summary>
    public void RestoreOrientation()
    {
        Screen.autorotateToLandscapeLeft = m_autorotateToLandscapeLeft;
        Screen.autorotateToLandscapeRight = m_autorotateToLandscapeRight;
        Screen.autorotateToPortrait = m_autorotateToPortrait;
        Screen.autorotateToPortraitUpsideDown = m_autorotateToPortraitUpsideDown;
        Screen.orientation = m_orientation;
    }

    private void LockAll()
    {
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        Screen.orientation = ScreenOrientation.AutoRotation;
    }

    private void LockLandscape()
    {
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;

        Screen.orientation = ScreenOrientation.LandscapeLeft;   // we don't know if it is Left or Right, but let's first remember we are in landscape.
        Screen.orientation = ScreenOrientation.AutoRotation;

    }

    /// <summary>
    /// This mirrors LockLandscape. Setting Portrait before AutoRotation puts the screen upright
    /// first, and auto-rotation then only allows the two portrait flags.
    /// </summary>
    private void LockPortrait()
    {
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;

        Screen.orientation = ScreenOrientation.Portrait;
        Screen.orientation = ScreenOrientation.AutoRotation;
    }
}
