/*
 * Adds a Refresh extension that blocks until the element's dispatcher has run queued
 * Render-priority work.
 */
using System;
using System.Windows;

namespace SetupUI {
	public static class ExtensionMethods {
		private static Action EmptyDelegate = delegate () { };
		public static void Refresh(this UIElement uiElement) {
			uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
		}
	}
}
