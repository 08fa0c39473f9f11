/*
 * Shows and edits the calculated fields of one related record. The constructor connects the
 * adapter and loads that record's fields into the adapter's data set. A BindingSource carries them
 * to a grid of FieldName and Formula. Each button first ends any open grid edit, then calls the
 * adapter. If the launch arguments name a field, the form makes that row current, or adds a new
 * row carrying the name. The adapter lives as long as the form and is disposed when it closes.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Erp.Adapters;
using Erp.BO;
using Epicor.Utilities;

namespace Erp.UI.App.CalculatedFieldEditor {
  /// <summary>
  /// The calculated field editor that CalculatedFieldArgs launches: the calculated fields of one
  /// record in a grid, with New, Check Syntax and Save.
  /// </summary>
  public class CalculatedFieldEditorForm : Form {
    private CalculatedFieldArgs args;
    private CalculatedFieldAdapter adapter;
    private BindingSource fields = new BindingSource();

    public CalculatedFieldEditorForm(CalculatedFieldArgs args) {
      this.args = args;
      this.Text = "Calculated Fields";
      this.adapter = new CalculatedFieldAdapter(args.sender);
      // The adapter must be connected before any service call, and the load fills
      // CalculatedFieldData, which the binding below reads.
      this.adapter.BOConnect();
      this.adapter.GetByRelatedTo(args.relatedToSchemaName, args.relatedToTableName, args.relatedToSysRowID);
      this.fields.DataSource = this.adapter.CalculatedFieldData;
      // Binding the data set with a member name makes the grid follow the table itself, so rows
      // added later by NewField show up without rebinding.
      this.fields.DataMember = "CalculatedField";
      // The user can neither add nor delete rows, so rows come only from the service through
      // NewField, and the grid has no blank placeholder row.
      DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
      foreach (string column in new string[] { "FieldName", "Formula" })
        grid.Columns.Add(new DataGridViewTextBoxColumn { Name = column, DataPropertyName = column, HeaderText = column, DefaultCellStyle = { DataSourceNullValue = string.Empty } });
      grid.DataSource = this.fields;
      FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
      this.AddButton(buttons, "New", () => this.NewField());
      this.AddButton(buttons, "Check Syntax", () => {
        // Current is null when the grid has no rows, and the Current property below would then
        // fail.
        if (this.fields.Current != null)
          this.adapter.CheckFormulaSyntax(this.Current.FieldName);
      });
      this.AddButton(buttons, "Save", () => this.adapter.UpdateCalculatedField());
      this.Controls.Add(grid);
      this.Controls.Add(buttons);
      string name = args.calculatedFieldName;
      // Short-circuit order matters: with fields Total and Tax, "tax" is matched by MakeCurrent
      // and no row is added; with "Margin" nothing matches, so NewField appends a row and makes it
      // current, and the name is written into it; if the adapter refuses the new row, nothing is
      // set.
      if (!string.IsNullOrEmpty(name) && !this.MakeCurrent(name) && this.NewField())
        this.Current.FieldName = name;
    }

    private CalculatedFieldDataSet.CalculatedFieldRow Current {
      // Assumes a current row exists; callers either check first or have just positioned the
      // binding.
      get { return (CalculatedFieldDataSet.CalculatedFieldRow) ((DataRowView) this.fields.Current).Row; }
    }

    private void AddButton(FlowLayoutPanel buttons, string text, Action action) {
      Button button = new Button { Text = text, AutoSize = true };
      // Edits still open in the grid are ended, so the adapter sends them.
      button.Click += (sender, e) => {
        this.fields.EndEdit();
        action();
      };
      buttons.Controls.Add(button);
    }

    /// <summary>
    /// Moves Position while searching, so a hit stays current; a miss leaves the last row current
    /// until NewField moves on.
    /// </summary>
    private bool MakeCurrent(string fieldName) {
      for (int i = 0; i < this.fields.Count; i++) {
        this.fields.Position = i;
        if (this.Current.FieldName.KeyCompare(fieldName) == 0)
          return true;
      }
      return false;
    }

    private bool NewField() {
      // False when the adapter refuses the new row, for example when a before-hook vetoes it; the
      // binding is then left unchanged.
      if (!this.adapter.GetNewCalculatedField(this.args.relatedToSchemaName, this.args.relatedToTableName, this.args.relatedToSysRowID))
        return false;
      // The new row is the last one of the unsorted view, so moving last makes it current.
      this.fields.MoveLast();
      return true;
    }

    protected override void OnFormClosed(FormClosedEventArgs e) {
      // Releases the adapter when the form goes away.
      this.adapter.Dispose();
      base.OnFormClosed(e);
    }
  }
}
