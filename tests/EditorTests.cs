/*
 * Opens the editor through CalculatedFieldArgs.Start on a record saved with Total and Tax. The
 * first launch names an existing field in a different case, the second a new name. Each test
 * checks the grid's rows, the current row and the buttons.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Erp.UI.App.CalculatedFieldEditor;
using Xunit;

namespace Erp.Tests {
  public class EditorTests {
    [Fact]
    public void StartOpensTheEditorOnTheNamedFieldOrANewOne() {
      Guid record = Caller.Record("Total", "Tax");
      using (Form form = (Form) CalculatedFieldArgs.Start(new Caller(), "Erp", "Customer", record, "", "tax")) {
        DataGridView grid = form.Controls.OfType<DataGridView>().Single();
        // Only the two saved fields appear, since the grid adds no blank placeholder row.
        Assert.Equal(2, grid.Rows.Count);
        Assert.Equal("Tax", grid.CurrentRow.Cells["FieldName"].Value);
        // The three buttons are New, Check Syntax and Save.
        Assert.Equal(3, form.Controls.OfType<FlowLayoutPanel>().Single().Controls.Count);
        // Closing raises OnFormClosed, which disposes the adapter before using disposes the form.
        form.Close();
      }
      using (Form form = (Form) CalculatedFieldArgs.Start(new Caller(), "Erp", "Customer", record, "", "Margin")) {
        DataGridView grid = form.Controls.OfType<DataGridView>().Single();
        // Margin matched nothing, so a third, unsaved row was added and made current.
        Assert.Equal(3, grid.Rows.Count);
        Assert.Equal("Margin", grid.CurrentRow.Cells["FieldName"].Value);
        form.Close();
      }
    }
  }
}
