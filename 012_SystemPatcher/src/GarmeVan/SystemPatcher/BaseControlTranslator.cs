/*
 * Recursively passes the display text of a control and all its descendants through a translation
 * function and writes the result back. Forms, panels, labels, text boxes and buttons get their
 * Text replaced, and data grids get their column headers replaced; other control types are only
 * descended into.
 */
using System;
using System.Linq;
using System.Windows.Forms;
namespace GarmeVan.SystemPatcher;
public static class BaseControlTranslator
{
 public static void Translate(Control control, Func<string, string> translator)
 {
  if (control is Form form)
  {
   form.Text = Translate(form.Text, translator);
  }
  if (control is Panel panel)
  {
   panel.Text = Translate(panel.Text, translator);
  }
  if (control is Label label)
  {
   label.Text = Translate(label.Text, translator);
  }
  if (control is TextBoxBase textBoxBase)
  {
   textBoxBase.Text = Translate(textBoxBase.Text, translator);
  }
  if (control is ButtonBase buttonBase)
  {
   buttonBase.Text = Translate(buttonBase.Text, translator);
  }
  if (control is DataGridView dataGridView)
  {
   foreach (DataGridViewColumn column in dataGridView.Columns.OfType<DataGridViewColumn>())
   {
    column.HeaderText = Translate(column.HeaderText, translator);
   }
  }
  foreach (Control child in control.Controls.OfType<Control>())
  {
   Translate(child, translator);
  }
 }
 private static string Translate(string text, Func<string, string> translator)
 {
  return translator(text);
 }
}
