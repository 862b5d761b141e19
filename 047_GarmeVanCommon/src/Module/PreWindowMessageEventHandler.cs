/*
 * Takes a Windows Forms message by ref, so handlers may modify it, and returns bool.
 */
using System.Windows.Forms;

namespace GarmeVan.Common.Module
{
	public delegate bool PreWindowMessageEventHandler(ref Message m);
}
