using System;

namespace ViperMenuLauncher_winform
{
    /// <summary>
    /// This interface establishes the contract for the other implementing classes of this interface.  The
    /// various Controllers will describe how they operate within the methods.
    /// </summary>
    interface TouchScreen
    {
        void SaveSettings();
        void LoadSettings();
        Boolean Calibrate();
    }

}
