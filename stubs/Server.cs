// Stand-in for the application server: calculated fields kept in memory for the life of the process.
using System;
using System.Data;
using Epicor.ServiceModel.Channels;
using Epicor.Utilities;
using Erp.Contracts;
using Ice.Bpm.Context;

namespace Erp.Contracts {
  public interface CalculatedFieldSvcContract {
    void GetByRelatedTo(string relatedToSchemaName, string relatedToTableName, Guid relatedToSysRowID, DataSet ds);

    void GetNewCalculatedField(string relatedToSchemaName, string relatedToTableName, Guid relatedToSysRowID, DataSet ds);

    void UpdateCalculatedField(DataSet ds);

    void CheckFormulaSyntax(string fieldName, DataSet ds);
  }
}

namespace Erp.Proxy.BO {
  public class CalculatedFieldImpl : ImplBase<CalculatedFieldSvcContract>, CalculatedFieldSvcContract, IDisposable {
    private static readonly object storeLock = new object();
    private static DataTable store;

    public ContextDataSet BpmContext { get; set; }

    private static DataTable Store(DataSet ds) {
      return store ?? (store = ds.Tables["CalculatedField"].Clone());
    }

    private static DataRow[] Changed(DataSet ds) {
      return ds.Tables["CalculatedField"].Select("", "", DataViewRowState.Added | DataViewRowState.ModifiedCurrent);
    }

    public void GetByRelatedTo(string relatedToSchemaName, string relatedToTableName, Guid relatedToSysRowID, DataSet ds) {
      DataTable fields = ds.Tables["CalculatedField"];
      fields.Clear();
      lock (storeLock) {
        foreach (DataRow row in Store(ds).Rows) {
          if (row["RelatedToSchemaName"].Equals(relatedToSchemaName) && row["RelatedToTableName"].Equals(relatedToTableName) && row["RelatedToSysRowID"].Equals(relatedToSysRowID))
            fields.ImportRow(row);
        }
      }
    }

    public void GetNewCalculatedField(string relatedToSchemaName, string relatedToTableName, Guid relatedToSysRowID, DataSet ds) {
      DataTable fields = ds.Tables["CalculatedField"];
      DataRow row = fields.NewRow();
      row["FieldName"] = string.Empty;
      row["Formula"] = string.Empty;
      row["RelatedToSchemaName"] = relatedToSchemaName;
      row["RelatedToTableName"] = relatedToTableName;
      row["RelatedToSysRowID"] = relatedToSysRowID;
      row["SysRowID"] = Guid.NewGuid();
      row["RowMod"] = "A";
      fields.Rows.Add(row);
    }

    // Stores the added and changed rows by SysRowID; a row without a name refuses them all.
    public void UpdateCalculatedField(DataSet ds) {
      DataRow[] rows = Changed(ds);
      foreach (DataRow row in rows) {
        if (string.IsNullOrWhiteSpace(row["FieldName"] as string))
          throw new InvalidOperationException("A calculated field needs a name.");
      }
      lock (storeLock) {
        DataTable stored = Store(ds);
        foreach (DataRow row in rows) {
          row["RowMod"] = string.Empty;
          for (int i = stored.Rows.Count - 1; i >= 0; i--) {
            if (stored.Rows[i]["SysRowID"].Equals(row["SysRowID"]))
              stored.Rows.RemoveAt(i);
          }
          stored.ImportRow(row);
        }
        stored.AcceptChanges();
      }
    }

    public void CheckFormulaSyntax(string fieldName, DataSet ds) {
      foreach (DataRow row in Changed(ds)) {
        if ((row["FieldName"] as string).KeyCompare(fieldName) != 0)
          continue;
        try {
          new DataColumn("Check", typeof(object), row["Formula"] as string);
        }
        catch (InvalidExpressionException ex) {
          throw new InvalidOperationException("The formula of " + row["FieldName"] + " is not valid: " + ex.Message);
        }
      }
    }

    public void Dispose() {
    }
  }
}
