// Stand-in for the third-party FluidKit library (assembly FluidKit, namespace FluidKit.Controls),
// which is not available here. Only ElementFlow, as BusyPanel uses it: a selector that shows its
// items side by side in a row and keeps the selected item in view.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace FluidKit.Controls
{
	public class ElementFlow : Selector
	{
		static ElementFlow()
		{
			var panel = new FrameworkElementFactory(typeof(StackPanel));
			panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			ItemsPanelProperty.OverrideMetadata(typeof(ElementFlow), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			var container = ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as FrameworkElement;
			if (container != null)
				container.BringIntoView();
		}
	}
}
