/*
 * Bundles the DateButton a drag started from, the dragged object and its DragAdorner into one
 * value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

namespace TalbeRa
{
	internal struct DragData
	{
		internal DragData(DateButton parent, object data, DragAdorner adorner)
		{
			this.Parent = parent;
			this.Data = data;
			this.Adorner = adorner;
		}

		internal DateButton Parent;
		internal object Data;
		internal DragAdorner Adorner;
	}
}
