/*
 * Declares two empty View subclasses that add nothing to the base View.
 */
using Xamarin.Forms;

namespace EvneTra.UI.Controls
{
	public class GRBack:View
	{		
		public GRBack ():base()
		{
		}
	}
	
	public class GRPageBack:View
	{		
		public GRPageBack ():base()
		{
		}
	}
}
