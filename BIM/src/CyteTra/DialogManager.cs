/*
 * Asks the user for a save path, confirming overwrites and adding the default extension, and
 * returns the chosen file name.
 */
using System;
using System.Windows.Forms;

namespace BIM.CyteTra
{
    public class DialogManager
    {
        static public string SaveDialog()
        {
            using (SaveFileDialog s = new SaveFileDialog())
            {
                s.OverwritePrompt = true;
                s.AddExtension = true;
                s.DefaultExt = StringRes.DefaultFileExt;
                s.Filter = StringRes.SaveDialogFileFilter;

                // Cancel or closing the dialog yields String.Empty, which callers must check for.
                if (DialogResult.OK != s.ShowDialog())
                {
                    return String.Empty;
                }

                return s.FileName;
            }
        }
    }
}
