/*
 * An Entry with a fixed height request and extra settable properties. SetVerifyState raises
 * StateChanged, passing the boxed bool as the sender, and moves focus back to the editor when the
 * state is false.
 */
using System;
using Xamarin.Forms;

namespace EvneTra.UI.Controls
{
	/// <summary>
	/// A  editor  showing one line of editable text or data.
	/// </summary>
    public class DataEditor: Entry 
    {
        public DataEditor ()
		{
			base.HeightRequest = EvneTra.UI.Services.LayoutService.DATAEDITOR_HEIGTH;
		}
                
        public event EventHandler StateChanged;

        public InputType InputType {get; set;}

        public int IntTag { get; set; }

        public DataEditor NextEditor { get; set; }
        
        public bool ReadOnly { get; set; }
        
        public object Responder { get; set; }
 
        public Command ReturnCommand { get; set; }

        public ReturnType ReturnType { get; set; }

        /// <summary>
        /// Listeners must cast the sender to bool to read the state.
        /// </summary>
        public void SetVerifyState(bool state)
        {
            if (StateChanged != null) { StateChanged(state, EventArgs.Empty); };
            if (!state) { base.Focus(); }
        }
    }
}
