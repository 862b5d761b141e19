// Stand-in for AForge.Video (package not served): the frame event the camera stand-in raises.
using System;
using System.Drawing;

namespace AForge.Video
{
	public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

	public class NewFrameEventArgs : EventArgs
	{
		public NewFrameEventArgs(Bitmap frame)
		{
			Frame = frame;
		}

		/// <summary>The new frame; owned by the source, which disposes it after the event.</summary>
		public Bitmap Frame { get; }
	}
}
