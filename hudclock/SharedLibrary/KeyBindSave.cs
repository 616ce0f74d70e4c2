namespace SharedLibrary
{
    /// <summary>
    /// A class to save key bing combination into config file.
    /// </summary>
    public class KeyBindSave
    {
        /// <summary>
        /// The virtual keycode.
        /// </summary>
        public int KeyCode { get; set; }
        /// <summary>
        /// Should alt be pressed or not
        /// </summary>
        public bool UseAlt { get; set; }
        /// <summary>
        /// Should ctrl be pressed or not
        /// </summary>
        public bool UseCtrl { get; set; }
        /// <summary>
        /// Should shift be pressed or not
        /// </summary>
        public bool UseShift { get; set; }

        /// <summary>
        /// A parameterless constructor is required by the new() constraint of the load and save
        /// helpers. It leaves KeyCode at 0 and every modifier false.
        /// </summary>
        public KeyBindSave()
        {
        }

        /// <summary>
        /// Construktor
        /// </summary>
        /// <param name="keyCode">The virtual keycode pressed.</param>
        /// <param name="useAlt">Should alt be pressed or not</param>
        /// <param name="useCtrl">Should ctrl be pressed or not</param>
        /// <param name="useShift">Should shift be pressed or not</param>
        public KeyBindSave(int keyCode, bool useAlt, bool useCtrl, bool useShift)
        {
            KeyCode = keyCode;
            UseAlt = useAlt;
            UseCtrl = useCtrl;
            UseShift = useShift;
        }
    }
}
