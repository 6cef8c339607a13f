using UnityEngine;

#pragma warning disable 414

/// <summary>
/// Debug Tools is a singleton class that handles various debug-related functions.
///
/// Note that these functions only work in Editor mode.
/// </summary>
public class DebugTools : MonoBehaviour
{
    #region Constants
  
    public FramerateLimiter framerateLimit = DebugTools.FramerateLimiter.Off;
    public enum FramerateLimiter
    {
        Off=-1,
        Fps60=60,
        Fps30=30,
        Fps24=24,
        Fps10=10,
        Fps5=5
    }
    #endregion


    #region Methods
    void Update()
    {
        if (!Application.isEditor)
            return;
        if (framerateLimit != FramerateLimiter.Off) {
            System.Threading.Thread.Sleep(1000 / (int)framerateLimit);
        }
    }
 
#endregion
}
