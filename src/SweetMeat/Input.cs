namespace SweetMeat
{
    /// <summary>
    /// The one-finger input the runner needs. Unity reports the first touch as mouse button 0, so this
    /// covers both phones and the editor.
    /// </summary>
    public static class Input
    {
        /// <summary>
        /// True only on the frame the touch starts.
        /// </summary>
        public static bool JustTouched
        {
            get { return UnityEngine.Input.GetMouseButtonDown(0); }
        }

        public static bool IsTouching
        {
            get { return UnityEngine.Input.GetMouseButton(0); }
        }
    }
}
