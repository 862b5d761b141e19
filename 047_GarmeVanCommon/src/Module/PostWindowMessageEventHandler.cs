/*
 * Callback receiving a Windows Forms message by reference, returning nothing.
 */
using System.Windows.Forms;

namespace GarmeVan.Common.Module
{
	public delegate void PostWindowMessageEventHandler(ref Message m);
}
