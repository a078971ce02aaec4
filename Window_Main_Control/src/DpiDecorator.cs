/*
 * Undoes system DPI scaling for its child: once loaded, it applies the inverse of the device
 * transform as a LayoutTransform. At 144 DPI, M11 and M22 are 1.5, so the content is scaled by
 * about 0.667.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Window_Main_Control
{
	public class DpiDecorator : Decorator
	{
		public DpiDecorator()
		{
			this.Loaded += (s, e) =>
			{
				var presentationSource = PresentationSource.FromVisual(this);
				Matrix m = presentationSource.CompositionTarget.TransformToDevice;
				ScaleTransform dpiTransform = new ScaleTransform(1 / m.M11, 1 / m.M22);
				if (dpiTransform.CanFreeze)
				{
					dpiTransform.Freeze();
				}
				this.LayoutTransform = dpiTransform;
			};
		}
	}
}
