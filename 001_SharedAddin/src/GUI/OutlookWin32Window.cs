/*
 * Finds the native Win32 handle of an Outlook inspector or explorer window by its window class
 * name and caption, so it can serve as an IWin32Window parent for dialogs. Handle is zero when no
 * matching window is found.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace SharedAddin.GUI
{
	public sealed class OutlookWin32Window : IWin32Window
	{
		#region Public Data Members
		public IntPtr Handle { get; private set; }
		#endregion #region public data members

		#region Private Data Members
		private const string INSPECTOR_CLASS_NAME_OFFICE_2003_WORD_EDITOR = "OpusApp";
		private const string INSPECTOR_CLASS_NAME_STANDARD = "rctrl_renwnd32";
		private const string EXPLORER_CLASS_NAME_STANDARD = "rctrl_renwnd32";
		#endregion #region private data members


		#region public instance methods
		public OutlookWin32Window(Inspector pInspector)
		{
			// Inspectors normally share the explorer class name; the Word editor under major
			// version 11 uses another one.
			string inspectorClassName = GetInspectorClassName(pInspector);
			string caption = pInspector.Caption;
			// The caption must match the window title exactly for FindWindowW to find it.
			Handle = FindWindow(inspectorClassName, caption);
		}

		public OutlookWin32Window(Explorer pExplorer)
		{
			string caption = pExplorer.Caption;
			Handle = FindWindow(EXPLORER_CLASS_NAME_STANDARD, caption);
		}
		#endregion #region public instance methods

		#region private instance methods
		/// <summary>
		/// user32 is Windows-only: under Mono the call fails, and no window is found (Handle zero).
		/// </summary>
		private static IntPtr FindWindow(string pClassName, string pCaption)
		{
			try
			{
				return NativeMethods.FindWindowW(pClassName, pCaption);
			}
			catch (TypeLoadException)
			{
				return IntPtr.Zero;
			}
		}

		private string GetInspectorClassName(Inspector pInspector)
		{
			string default_class_name = INSPECTOR_CLASS_NAME_STANDARD;

			if (pInspector.EditorType == OlEditorType.olEditorWord && Addin.OutlookMajorVersion == 11)
			{
				default_class_name = OutlookWin32Window.INSPECTOR_CLASS_NAME_OFFICE_2003_WORD_EDITOR;
			}

			return default_class_name;
		}
		#endregion
	}
}
