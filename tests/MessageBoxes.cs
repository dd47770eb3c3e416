using System;
using System.Collections;
using System.Windows.Forms;

namespace GliderTools.Tests
{
	/// <summary>
	/// Closes the message boxes that a call shows, so that a test under Xvfb ends alone.
	/// </summary>
	internal static class MessageBoxes
	{
		/// <returns>How many message boxes the call showed</returns>
		internal static int Dismiss(Action call)
		{
			int shown = 0;
			using (Timer timer = new Timer())
			{
				timer.Interval = 100;
				timer.Tick += delegate
				{
					foreach (Form form in new ArrayList(Application.OpenForms))
						if (form.Modal)
						{
							form.Close();
							shown++;
						}
				};
				timer.Start();
				call();
			}
			return shown;
		}
	}
}
