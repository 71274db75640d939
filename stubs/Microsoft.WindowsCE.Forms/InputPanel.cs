// Plain stand-in for the device's soft keyboard (Microsoft.WindowsCE.Forms.InputPanel), which a
// desktop doesn't have: it only keeps the state it is given. See the README.
using System;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel : IDisposable
	{
		public bool Enabled { get; set; }

		public void Dispose()
		{
			Enabled = false;
		}
	}
}
