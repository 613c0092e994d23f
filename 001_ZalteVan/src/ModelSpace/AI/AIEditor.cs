/*
 * Builds a Windows Forms dialog entirely in code. It always has twelve filename boxes for F1 to
 * F12. When a script list is given, it also shows a checked list of every ScriptId, with those
 * already in the list ticked. OK runs Apply, which adds the ticked scripts, re-sorts the list by
 * priority, stores the filenames and saves the key assignments. Cancel never calls Apply, so
 * nothing is written.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ZalteVan.Controllers.GameStates.InputHelpers;
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.AI
{
    /// <summary>
    /// Editor dialog: adds scripts to a piece's AI script list (when one is given) and assigns
    /// AI script-list filenames to F1-F12.
    /// </summary>
    public class AIEditor : Form
    {
        private readonly ScriptListForPiece ScriptList;
        private readonly AIScriptFilenamesAssignedToFunctionKeysManager KeyFiles;
        private readonly CheckedListBox ScriptBox = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly TextBox[] FileBoxes = new TextBox[12];

        public AIEditor(Piece piece, ScriptListForPiece scriptList, AIScriptFilenamesAssignedToFunctionKeysManager keyFiles)
        {
            ScriptList = scriptList;
            KeyFiles = keyFiles;
            Text = piece != null ? Resources.GameSceneEditState_Refresh_AI_Script_Editor + " - " + piece.UnitName : Resources.GameSceneEditState_Refresh_AI_Script_Editor;
            StartPosition = FormStartPosition.CenterScreen;
            // The form is widened only when the script list is shown beside the 270-wide key
            // panel.
            ClientSize = new System.Drawing.Size(scriptList != null ? 640 : 280, 420);

            var keyPanel = new TableLayoutPanel { Dock = DockStyle.Right, Width = 270, ColumnCount = 2 };
            for (int i = 0; i < FileBoxes.Length; i++)
            {
                keyPanel.Controls.Add(new Label { Text = "F" + (i + 1), AutoSize = true });
                // Box i holds the filename for key F(i+1), so index 0 is F1.
                keyPanel.Controls.Add(FileBoxes[i] = new TextBox { Text = keyFiles.GetFilename(i), Width = 220 });
            }
            var ok = new Button { Text = Resources.InputBox_Show_OK, DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            ok.Click += (s, e) => Apply();
            var cancel = new Button { Text = Resources.Cancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            AcceptButton = ok;
            CancelButton = cancel;

            if (scriptList != null)
            {
                foreach (ScriptId id in Enum.GetValues(typeof(ScriptId)))
                    ScriptBox.Items.Add(id, scriptList.List.Any(x => x.Id == id));
                // a script list can only grow, so scripts already in it stay ticked
                ScriptBox.ItemCheck += (s, e) => { if (e.CurrentValue == CheckState.Checked) e.NewValue = CheckState.Checked; };
                Controls.Add(ScriptBox);
            }
            Controls.AddRange(new Control[] { keyPanel, ok, cancel });
        }

        private void Apply()
        {
            if (ScriptList != null)
            {
                // Scripts already in the list cannot be unticked, so they are among the checked
                // items and are passed to AddScript again.
                foreach (ScriptId id in ScriptBox.CheckedItems)
                    ScriptList.AddScript(id);
                ScriptList.SortByPriority();
            }
            for (int i = 0; i < FileBoxes.Length; i++)
                KeyFiles.SetFilename(i, FileBoxes[i].Text.Trim().Length > 0 ? FileBoxes[i].Text.Trim() : null);
            KeyFiles.Save();
        }
    }
}
