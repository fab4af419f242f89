/*
 * Main runs Form1 on an STA thread, while Forms lazily hands out one shared MyForms whose Form2
 * property builds the dialog on first use.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace SpinCycle.My
{
	[StandardModule]
	[HideModuleName]
	internal sealed class MyProject
	{
		internal sealed class MyForms
		{
			public Form2 m_Form2;

			public Form2 Form2
			{
				[DebuggerNonUserCode]
				get
				{
					// A closed Form2 is disposed, so a fresh one is built instead of returning the
					// dead instance.
					if (m_Form2 == null || m_Form2.IsDisposed)
					{
						m_Form2 = new Form2();
					}
					return m_Form2;
				}
			}
		}

		private static MyForms m_Forms;

		internal static MyForms Forms
		{
			[DebuggerNonUserCode]
			get
			{
				if (m_Forms == null)
				{
					m_Forms = new MyForms();
				}
				return m_Forms;
			}
		}

		[STAThread]
		public static void Main()
		{
			Application.Run(new Form1());
		}
	}
}
