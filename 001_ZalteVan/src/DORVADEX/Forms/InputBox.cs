/*
 * Shows a modal Windows Forms dialog with a prompt, a prefilled text box and OK/Cancel buttons. It
 * returns which button closed it and writes the edited text back through the ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalteVan.Properties;

namespace ZalteVan.DORVADEX.Forms
{
    public static class InputBox
    {
        public static DialogResult Show(string title, string promptText, ref string value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;
            buttonOk.Text = Resources.InputBox_Show_OK;
            buttonCancel.Text = Resources.Cancel;

            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 36, 372, 20);
            buttonOk.SetBounds(228, 72, 75, 23);
            buttonCancel.SetBounds(309, 72, 75, 23);

            label.AutoSize = true;
            // The right anchors let the later width change stretch the text box and slide the
            // buttons with the right edge.
            textBox.Anchor |= AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.ClientSize = new System.Drawing.Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            // Sized after the controls are added so the auto-sized label's width is known. A label
            // ending at 250 gives max(300, 260) = 300.
            form.ClientSize = new System.Drawing.Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            // Enter triggers OK and Escape triggers Cancel.
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            // Copied back even on Cancel, so callers must check the returned result before
            // trusting the value.
            value = textBox.Text;
            form.Dispose();
            return dialogResult;
        }
    }
}
