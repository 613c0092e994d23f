/*
 * Builds one row per shrub billboard manager: an include box, a noise level spinner from -1 to 1,
 * and a Rare box. Each row is seeded from the matching input placer entry or, if there is none,
 * left unticked at level 0 with the manager's own rare setting. Clicking OK builds the output from
 * the ticked rows through MakePlacer, which carries over the selfishness and variance chance of
 * the input entry for the same manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ViewSpace.Billboards;

namespace ZalteVan.Controllers.EditorForms
{
    /// <summary>
    /// Editor dialog: picks which shrub billboards the noise placer uses, at what noise level, and
    /// which only turn up rarely. The output list is made on OK only; on Cancel it stays null.
    /// </summary>
    public class ShrubCreator : Form
    {
        /// <summary>
        /// Each row holds the manager, its include box, its level spinner and its Rare box, in
        /// table order.
        /// </summary>
        private readonly List<Tuple<BillboardManager, CheckBox, NumericUpDown, CheckBox>> Rows = new List<Tuple<BillboardManager, CheckBox, NumericUpDown, CheckBox>>();
        private readonly NoiseObjectList_Command.PlacerAndLevel[] Input;

        public List<NoiseObjectList_Command.PlacerAndLevel> OutputPlacerList { get; private set; }

        public ShrubCreator(BillboardManagerManager bbmm, Context context, NoiseObjectList_Command.PlacerAndLevel[] placerList)
        {
            Input = placerList;
            Text = "Shrub Creator";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(460, 400);

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, AutoScroll = true };
            foreach (BillboardManager bm in bbmm.List.Where(b => b.BillboardOptions.IsShrub))
            {
                // Takes the first input entry whose Placer equals this manager; later duplicates
                // are ignored.
                var old = placerList.FirstOrDefault(p => p.Placer == bm);
                // A stored level must lie within the spinner's range of -1 to 1, since setting
                // Value outside that range throws.
                var row = Tuple.Create(bm, new CheckBox { Text = bm.GetName(), Checked = old != null, AutoSize = true },
                                       new NumericUpDown { Minimum = -1, Maximum = 1, DecimalPlaces = 2, Increment = 0.05m, Value = old != null ? (decimal)old.Level : 0 },
                                       new CheckBox { Text = "Rare", Checked = old != null ? old.IsRare : bm.BillboardOptions.RareShrub });
                table.Controls.AddRange(new Control[] { row.Item2, row.Item3, row.Item4 });
                Rows.Add(row);
            }
            var ok = new Button { Text = Properties.Resources.InputBox_Show_OK, DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // The button's DialogResult closes the dialog only after this Click handler has run,
            // so the list exists when the dialog returns OK. Enter, through AcceptButton, performs
            // the same click.
            ok.Click += (s, e) => OutputPlacerList = Rows.Where(r => r.Item2.Checked).Select(MakePlacer).ToList();
            var cancel = new Button { Text = Properties.Resources.Cancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { table, ok, cancel });
        }

        private NoiseObjectList_Command.PlacerAndLevel MakePlacer(Tuple<BillboardManager, CheckBox, NumericUpDown, CheckBox> row)
        {
            var old = Input.FirstOrDefault(p => p.Placer == row.Item1);
            // The level comes from the spinner as a float and Rare comes from its checkbox.
            // Selfishness and variance chance have no control here, so they carry over from the
            // input entry, or are 0 for a newly ticked shrub.
            return new NoiseObjectList_Command.PlacerAndLevel(row.Item1, (float)row.Item3.Value, old != null ? old.Selfishness : 0, row.Item4.Checked)
                       { VarianceChance = old != null ? old.VarianceChance : 0 };
        }
    }
}
