/*
 * A typed DataSet with one table, CalculatedField, holding a field's name, formula, related
 * schema, table and record, RowMod and SysRowID. Columns added by name alone are strings, and the
 * two identifiers are Guid. The table overrides row creation, so every row that NewRow, Rows.Add
 * or ImportRow puts in it is a CalculatedFieldRow, and the editor relies on that when it casts the
 * bound row.
 */
using System;
using System.Collections;
using System.Data;

namespace Erp.BO {
  /// <summary>
  /// The calculated fields of related records: one table, CalculatedField, of typed rows.
  /// </summary>
  public class CalculatedFieldDataSet : DataSet {
    public CalculatedFieldDataSet() {
      this.Tables.Add(new CalculatedFieldDataTable());
    }

    /// <summary>
    /// The cast holds because the constructor adds this table under exactly this name.
    /// </summary>
    public CalculatedFieldDataTable CalculatedField { get { return (CalculatedFieldDataTable) this.Tables["CalculatedField"]; } }

    public class CalculatedFieldDataTable : DataTable {
      public CalculatedFieldDataTable()
          : base("CalculatedField") {
        foreach (string name in new string[] { "FieldName", "Formula", "RelatedToSchemaName", "RelatedToTableName", "RowMod" })
          this.Columns.Add(name);
        this.Columns.Add("RelatedToSysRowID", typeof(Guid));
        this.Columns.Add("SysRowID", typeof(Guid));
      }

      /// <summary>
      /// DataTable does not enumerate its own rows, so this lets a foreach walk the rows directly.
      /// </summary>
      public IEnumerator GetEnumerator() { return this.Rows.GetEnumerator(); }

      /// <summary>
      /// This override and the next one are both needed for typed rows; without them the editor's
      /// cast of its current row to CalculatedFieldRow would throw.
      /// </summary>
      protected override Type GetRowType() { return typeof(CalculatedFieldRow); }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CalculatedFieldRow(builder); }
    }

    public class CalculatedFieldRow : DataRow {
      internal CalculatedFieldRow(DataRowBuilder builder)
          : base(builder) { }

      /// <summary>
      /// The getter casts the raw value, so a row whose FieldName is DBNull throws
      /// InvalidCastException here, not a null return.
      /// </summary>
      public string FieldName { get { return (string) this["FieldName"]; } set { this["FieldName"] = value; } }

      public string RowMod { get { return (string) this["RowMod"]; } set { this["RowMod"] = value; } }
    }
  }
}
