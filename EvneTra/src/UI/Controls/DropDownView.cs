/*
 * A Picker that raises Clicked and OpenStateChanged only when outside code calls OnClick or
 * FiredOpenState.
 */
using System;
using Xamarin.Forms;

namespace EvneTra.UI.Controls
{
    public class DropDownView : Picker
    {
        public event EventHandler Clicked;

        public event EventHandler OpenStateChanged;

        public void FiredOpenState(bool isOpen)
        {
            if (OpenStateChanged != null)
            {
                // Handlers get the open state as the sender, boxed as a bool, not the control.
                OpenStateChanged(isOpen, EventArgs.Empty);
            }
        }

        public void OnClick()
        {
            if (Clicked != null)
            {
                Clicked(this, EventArgs.Empty);
            }
        }
    }
}
