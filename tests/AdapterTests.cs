/*
 * Tests the adapter's public calls against the in-memory server. The server's store is static and
 * shared by every adapter in the process, so each test saves or uses its own record Guid to keep
 * its rows apart from those of other tests. Caller provides the session the adapter reads through
 * ILaunch, and helpers for a connected adapter and a saved record. The tests cover loading,
 * adding, saving, refused saves, syntax checks, vetoes, data set selection by mode, the BPM
 * context and disposal.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Erp.Adapters;
using Ice.Bpm.Context;
using Ice.Core;
using Ice.Lib.Framework;
using Ice.Lib.Searches;
using Xunit;

namespace Erp.Tests {
  // The screen that opens the adapter or launches the editor, holding the session.
  public class Caller : ILaunch {
    public object Session { get; } = new Session();

    /// <summary>
    /// Most tests need a connected adapter; the tests that construct one directly check behaviour
    /// before BOConnect.
    /// </summary>
    public static CalculatedFieldAdapter Connect() {
      CalculatedFieldAdapter adapter = new CalculatedFieldAdapter(new Caller());
      adapter.BOConnect();
      return adapter;
    }

    // Saves a new record with a calculated field of each name, and returns its SysRowID.
    public static Guid Record(params string[] names) {
      Guid record = Guid.NewGuid();
      using (CalculatedFieldAdapter adapter = Connect()) {
        // This collection is live, so after each GetNewCalculatedField the row just added is its
        // last element.
        DataRowCollection rows = adapter.CalculatedFieldData.CalculatedField.Rows;
        foreach (string name in names) {
          adapter.GetNewCalculatedField("Erp", "Customer", record);
          rows[rows.Count - 1]["FieldName"] = name;
          rows[rows.Count - 1]["Formula"] = "Price * 2";
        }
        // Blank names would make the save refuse, so callers must pass non-blank names.
        Assert.True(adapter.UpdateCalculatedField());
      }
      return record;
    }
  }

  public class AdapterTests {
    [Fact]
    public void LoadGivesOnlyThatRecordsFields() {
      Guid record = Caller.Record("Total", "Tax");
      // A second record's fields sit in the same store, so the load below is shown to filter on
      // the record and not to return everything.
      Caller.Record("Net", "Gross");
      CalculatedFieldAdapter adapter = Caller.Connect();
      Assert.True(adapter.GetByRelatedTo("Erp", "Customer", record));
      DataRowCollection rows = adapter.CalculatedFieldData.CalculatedField.Rows;
      // The fields come back in the order in which they were saved: Total, then Tax.
      Assert.Equal(new[] { "Total", "Tax" }, new[] { rows[0]["FieldName"], rows[1]["FieldName"] });
      // Loaded rows arrive unchanged, so a fresh load leaves nothing for a later save to send.
      Assert.False(adapter.CalculatedFieldData.HasChanges());
    }

    [Fact]
    public void NewAddsARowOfThatRecord() {
      Guid record = Guid.NewGuid();
      CalculatedFieldAdapter adapter = Caller.Connect();
      Assert.True(adapter.GetNewCalculatedField("Erp", "Customer", record));
      DataRow row = adapter.CalculatedFieldData.CalculatedField.Rows[0];
      // "A" marks a row the service has just created.
      Assert.Equal("A", row["RowMod"]);
      Assert.Equal(record, row["RelatedToSysRowID"]);
    }

    [Fact]
    public void SaveStoresAndLeavesNothingPending() {
      Guid record = Guid.NewGuid();
      CalculatedFieldAdapter adapter = Caller.Connect();
      adapter.GetNewCalculatedField("Erp", "Customer", record);
      adapter.CalculatedFieldData.CalculatedField.Rows[0]["FieldName"] = "Total";
      Assert.True(adapter.UpdateCalculatedField());
      // After a successful save nothing is pending, so saving again sends no rows.
      Assert.False(adapter.CalculatedFieldData.HasChanges());
      // A second adapter sees the saved field because the store outlives any single adapter.
      CalculatedFieldAdapter reader = Caller.Connect();
      reader.GetByRelatedTo("Erp", "Customer", record);
      Assert.Equal("Total", reader.CalculatedFieldData.CalculatedField.Rows[0]["FieldName"]);
    }

    [Fact]
    public void RefusedSaveKeepsRowsPendingAndRunsTheAfterHook() {
      CalculatedFieldAdapter adapter = Caller.Connect();
      string after = null;
      adapter.AfterAdapterMethod += (sender, e) => after = e.MethodName;
      adapter.GetNewCalculatedField("Erp", "Customer", Guid.NewGuid());
      // The new row's name is empty, so the server refuses the save; the adapter reports false but
      // still raises its after-hook with the method name, and the row stays pending for a retry.
      Assert.False(adapter.UpdateCalculatedField());
      Assert.True(adapter.CalculatedFieldData.HasChanges());
      Assert.Equal("UpdateCalculatedField", after);
    }

    [Fact]
    public void CheckFindsTheFieldInAnyCaseAndReportsSyntaxErrors() {
      CalculatedFieldAdapter adapter = Caller.Connect();
      adapter.GetByRelatedTo("Erp", "Customer", Caller.Record("Total", "Tax"));
      adapter.CalculatedFieldData.CalculatedField.Rows[0]["Formula"] = "Price * (2";
      // Accepting leaves nothing pending, including the broken formula "Price * (2" on the first
      // row, Total.
      adapter.CalculatedFieldData.AcceptChanges();
      // Net is no field of this record, so the check passes, and the next assert shows it leaves
      // the set unchanged.
      Assert.True(adapter.CheckFormulaSyntax("Net"));
      Assert.False(adapter.CalculatedFieldData.HasChanges());
      // The name matches in any case: "tax" finds Tax, whose formula "Price * 2" is valid.
      Assert.True(adapter.CheckFormulaSyntax("tax"));
      TextWriter standardError = Console.Error;
      StringWriter error = new StringWriter();
      // In the stub, ExceptionBox.Show writes the message to standard error, so that stream is
      // captured here and restored in finally for later tests.
      Console.SetError(error);
      try {
        Assert.False(adapter.CheckFormulaSyntax("TOTAL"));
      }
      finally {
        Console.SetError(standardError);
      }
      // The message names the field as it is stored, Total, not as it was asked for, TOTAL.
      Assert.Contains("Total", error.ToString());
    }

    [Fact]
    public void VetoStopsEveryCallBeforeTheService() {
      CalculatedFieldAdapter adapter = Caller.Connect();
      bool after = false;
      // Every call is vetoed before it reaches the service.
      adapter.BeforeAdapterMethod += (sender, e) => e.Cancel = true;
      adapter.AfterAdapterMethod += (sender, e) => after = true;
      Assert.False(adapter.GetNewCalculatedField("Erp", "Customer", Guid.NewGuid()));
      Assert.False(adapter.GetByRelatedTo("Erp", "Customer", Guid.NewGuid()));
      Assert.False(adapter.UpdateCalculatedField());
      Assert.False(adapter.CheckFormulaSyntax(""));
      // The vetoed new row was never added.
      Assert.Equal(0, adapter.CalculatedFieldData.CalculatedField.Rows.Count);
      // Unlike a refused save, a vetoed call raises no after-hook.
      Assert.False(after);
    }

    [Fact]
    public void HandsOutTheDataSetOfEachMode() {
      // Not connected: the data sets already exist before BOConnect.
      CalculatedFieldAdapter adapter = new CalculatedFieldAdapter(new Caller());
      Assert.Same(adapter.CalculatedFieldList, adapter.GetCurrentDataSet(DataSetMode.ListDataSet));
      Assert.Same(adapter.CalculatedFieldData, adapter.GetCurrentDataSet(DataSetMode.DataDataSet));
      // primaryTable is not public, so reflection reads it to check that it names a table of the
      // data set.
      string primaryTable = (string) typeof(CalculatedFieldAdapter).GetProperty("primaryTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(adapter);
      Assert.NotNull(adapter.CalculatedFieldData.Tables[primaryTable]);
      DataSet search = adapter.GetCurrentSearchDataSet(SearchDataSetMode.Search);
      Assert.Same(search, adapter.GetCurrentSearchDataSet(SearchDataSetMode.Search));
      // Search data sets are kept one per mode, and the same one is returned on each request.
      Assert.NotSame(search, adapter.GetCurrentSearchDataSet(SearchDataSetMode.List));
      // An undefined mode value such as 9 gives an empty data set, not null and not an exception.
      Assert.Empty(adapter.GetCurrentDataSet((DataSetMode) 9).Tables);
      Assert.Empty(adapter.GetCurrentSearchDataSet((SearchDataSetMode) 9).Tables);
    }

    [Fact]
    public void BpmContextPassesOnOnlyOnceConnected() {
      CalculatedFieldAdapter adapter = new CalculatedFieldAdapter(new Caller());
      adapter.BpmContext = new ContextDataSet();
      // A context set before BOConnect is dropped, and reading it back gives null.
      Assert.Null(adapter.BpmContext);
      adapter.BOConnect();
      ContextDataSet context = new ContextDataSet();
      adapter.BpmContext = context;
      Assert.Same(context, adapter.BpmContext);
    }

    [Fact]
    public void DisposeReleasesTheSetsOfAConnectedAdapterOnly() {
      CalculatedFieldAdapter adapter = Caller.Connect();
      DataSet data = adapter.CalculatedFieldData;
      adapter.Dispose();
      Assert.Null(adapter.BusinessObject);
      // Disposing a connected adapter clears its business object and replaces its data set, while
      // an unconnected one keeps the same set.
      Assert.NotSame(data, adapter.CalculatedFieldData);
      adapter = new CalculatedFieldAdapter(new Caller());
      data = adapter.CalculatedFieldData;
      adapter.Dispose();
      Assert.Same(data, adapter.CalculatedFieldData);
    }
  }
}
