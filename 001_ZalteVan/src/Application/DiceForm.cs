/*
 * A fixed-border dialog with two spinners limited to 1–6 and an OK button that is also the Enter
 * key, where RollResult adds the two values. Each new instance disposes the one built before it
 * through Destroy and then records itself in _Last, so only the newest is kept by this class for
 * Destroy to release.
 */
using System;
using System.Windows.Forms;
using ZalteVan.Properties;

namespace ZalteVan.Application
{
    /// <summary>
    /// Dice-camera roll: the player throws two real dice and enters what they show.
    /// </summary>
    public class DiceForm : Form
    {
        private static DiceForm _Last;
        private readonly NumericUpDown[] _Dice = new NumericUpDown[2];

        public int RollResult
        {
            // Two values of 1 to 6 give 2 to 12; for example 3 and 5 give 8. The decimal sum is
            // cast to int, which loses nothing because the spinners have no decimal places.
            get { return (int)(_Dice[0].Value + _Dice[1].Value); }
        }

        public DiceForm()
        {
            Text = "Dice Camera";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = ControlBox = false;
            ClientSize = new System.Drawing.Size(200, 80);
            for (int i = 0; i < 2; i++)
            {
                _Dice[i] = new NumericUpDown { Minimum = 1, Maximum = 6, Value = 1 };
                _Dice[i].SetBounds(12 + i * 92, 12, 84, 20);
                Controls.Add(_Dice[i]);
            }
            var ok = new Button { Text = Resources.InputBox_Show_OK, DialogResult = DialogResult.OK };
            ok.SetBounds(113, 46, 75, 23);
            Controls.Add(ok);
            AcceptButton = ok;
            // Disposes the form built before this one, if there is one and it is not yet disposed,
            // before recording this one, so a later Destroy reaches only the newest.
            Destroy();
            _Last = this;
        }

        /// <summary>
        /// Releases the last dice form when the game closes.
        /// </summary>
        public static void Destroy()
        {
            if (_Last != null && !_Last.IsDisposed) _Last.Dispose();
            _Last = null;
        }
    }
}
