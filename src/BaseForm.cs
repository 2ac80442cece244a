/*
 * Gives every derived form Ctrl+Tab and Ctrl+Shift+Tab switching through Application.OpenForms,
 * moving a cursor forward or backward and wrapping at either end.
 */
using System;
using System.Windows.Forms;

public class BaseForm : Form
{
    /// <summary>
    /// Static, so one cursor is shared by all forms deriving from this class; with 3 open forms and
    /// index 2, Ctrl+Tab wraps it to 0.
    /// </summary>
    private static int index = 0;

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == (Keys.Tab | Keys.Control))
        {
            index++;
            if (index >= Application.OpenForms.Count)
                index = 0;
            Form f = Application.OpenForms[index];
            if (f != this)
                f.Activate();
            return true;
        }
        else if (keyData == (Keys.Tab | Keys.Control | Keys.Shift))
        {
            index--;
            if (index < 0 || index >= Application.OpenForms.Count)
                index = Application.OpenForms.Count - 1;
            Form f = Application.OpenForms[index];
            if (f != this)
                f.Activate();
            return true;
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }
}
