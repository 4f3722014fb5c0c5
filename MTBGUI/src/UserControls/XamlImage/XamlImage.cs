/*
 * Lookless control whose look comes from a default style keyed to its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace MTBGUI.UserControls.XamlImage
{
	public class XamlImage : Control
	{
	    static XamlImage()
		{            
			DefaultStyleKeyProperty.OverrideMetadata(typeof(XamlImage), new FrameworkPropertyMetadata(typeof(XamlImage)));
		}
	}
}
