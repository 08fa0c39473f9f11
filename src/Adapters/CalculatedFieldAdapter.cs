/*
 * Wraps the server-side calculated field business object for a client form. Each public call runs
 * the framework's before and after hooks around one service call and hands the service the shared
 * CalculatedFieldData set. A failure comes back as false after the exception is shown.
 * OnCreateImpl creates the BO. The four data sets are built on first read, using class attributes
 * and security properties from the launching sender's session.
 */
using System;
using System.Data;
using Ice.Lib;
using Ice.Lib.Framework;
using Ice.Lib.Searches;
using Ice.Core;
using Ice.Bpm.Context;
using Erp.BO;
using Erp.Contracts;
using Erp.Proxy.BO;
using Epicor.ServiceModel.Channels;
using Epicor.Utilities;

namespace Erp.Adapters {
  public class CalculatedFieldAdapter : EpiBaseAdapter {
    /// <summary>
    /// Service implementation. It stays null until OnCreateImpl runs and is nulled again by
    /// Dispose, which is what BpmContext checks for.
    /// </summary>
    private CalculatedFieldImpl calculatedFieldBO;
    /// <summary>
    /// Backing fields for the lazy data set properties below. Null means not yet built or already
    /// disposed.
    /// </summary>
    private CalculatedFieldDataSet _calculatedFieldData;
    private CalculatedFieldDataSet _calculatedFieldDataSearch;
    private CalculatedFieldDataSet _calculatedFieldList;
    private CalculatedFieldDataSet _calculatedFieldListSearch;

    protected override string primaryTable { get { return "CalculatedField"; } }

    protected override string primaryColumn { get { return "SysRowID"; } }

    protected override string startsWithColumn { get { return ""; } }

    protected override string like { get { return ""; } }

    protected override string searchFormName { get { return EpiString.GetString(""); } }

    private CalculatedFieldDataSet calculatedFieldData {
      get {
        if (this._calculatedFieldData == null) {
          this._calculatedFieldData = new CalculatedFieldDataSet();
          // The sender must implement ILaunch or this cast throws on first access. CalculatedField
          // attributes from Erp.BO are applied before the set is handed out.
          Ice.Lib.ClassAttribute.ClassAttributeHandler.GetAttributes((DataSet) this._calculatedFieldData, "CalculatedField", "Erp.BO", (Session) ((ILaunch) this.sender).Session);
          this.setDSExtendedPropsForSecurity((DataSet) this._calculatedFieldData);
        }
        return this._calculatedFieldData;
      }
      set {
        this._calculatedFieldData = value;
      }
    }

    private CalculatedFieldDataSet calculatedFieldDataSearch {
      get {
        if (this._calculatedFieldDataSearch == null) {
          this._calculatedFieldDataSearch = new CalculatedFieldDataSet();
          Ice.Lib.ClassAttribute.ClassAttributeHandler.GetAttributes((DataSet) this._calculatedFieldDataSearch, "CalculatedField", "Erp.BO", (Session) ((ILaunch) this.sender).Session);
          this.setDSExtendedPropsForSecurity((DataSet) this._calculatedFieldDataSearch);
        }
        return this._calculatedFieldDataSearch;
      }
      set {
        this._calculatedFieldDataSearch = value;
      }
    }

    private CalculatedFieldDataSet calculatedFieldList {
      get {
        if (this._calculatedFieldList == null) {
          this._calculatedFieldList = new CalculatedFieldDataSet();
          Ice.Lib.ClassAttribute.ClassAttributeHandler.GetAttributes((DataSet) this._calculatedFieldList, "CalculatedField", "Erp.BO", (Session) ((ILaunch) this.sender).Session);
          this.setDSExtendedPropsForSecurity((DataSet) this._calculatedFieldList);
        }
        return this._calculatedFieldList;
      }
      set {
        this._calculatedFieldList = value;
      }
    }

    private CalculatedFieldDataSet calculatedFieldListSearch {
      get {
        if (this._calculatedFieldListSearch == null) {
          this._calculatedFieldListSearch = new CalculatedFieldDataSet();
          Ice.Lib.ClassAttribute.ClassAttributeHandler.GetAttributes((DataSet) this._calculatedFieldListSearch, "CalculatedField", "Erp.BO", (Session) ((ILaunch) this.sender).Session);
          this.setDSExtendedPropsForSecurity((DataSet) this._calculatedFieldListSearch);
        }
        return this._calculatedFieldListSearch;
      }
      set {
        this._calculatedFieldListSearch = value;
      }
    }

    public override string BusinessObjectName { get { return "Erp.BO.CalculatedField"; } }

    public override object BusinessObject { get { return this.calculatedFieldBO; } }

    /// <summary>
    /// Turns the service URI path into a colon-separated name, so a path "x/y/z" becomes "x:y:z".
    /// </summary>
    protected override string serviceNamespace { get { return ImplBase<CalculatedFieldSvcContract>.UriPath.Replace('/', ':'); } }

    protected override void OnCreateImpl() {
      this.calculatedFieldBO = WCFServiceSupport.CreateImpl<CalculatedFieldImpl>(this.Session, ImplBase<CalculatedFieldSvcContract>.UriPath);
    }

    protected override void onBOConnect() {
    }

    /// <summary>
    /// Passes through to the BO's BPM context. While no BO exists, reads give null and writes are
    /// dropped.
    /// </summary>
    public override ContextDataSet BpmContext {
      get {
        if (this.calculatedFieldBO != null)
          return this.calculatedFieldBO.BpmContext;
        return null;
      }
      set {
        if (this.calculatedFieldBO == null)
          return;
        this.calculatedFieldBO.BpmContext = value;
      }
    }

    public CalculatedFieldDataSet CalculatedFieldData { get { return this.calculatedFieldData; } }

    public CalculatedFieldDataSet CalculatedFieldList { get { return this.calculatedFieldList; } }

    /// <summary>
    /// List mode gets the list search set and Search mode the data search set. Any other mode gets
    /// a new empty DataSet that is not kept.
    /// </summary>
    public override DataSet GetCurrentSearchDataSet(SearchDataSetMode dsMode) {
      if (dsMode == SearchDataSetMode.List)
        return (DataSet) this.calculatedFieldListSearch;
      if (dsMode == SearchDataSetMode.Search)
        return (DataSet) this.calculatedFieldDataSearch;
      return new DataSet();
    }

    /// <summary>
    /// Same mapping for the working sets, with any other mode again yielding a fresh empty DataSet.
    /// </summary>
    public override DataSet GetCurrentDataSet(DataSetMode dsMode) {
      if (dsMode == DataSetMode.ListDataSet)
        return (DataSet) this.calculatedFieldList;
      if (dsMode == DataSetMode.DataDataSet)
        return (DataSet) this.calculatedFieldData;
      return new DataSet();
    }

    /// <summary>
    /// Asks the service for the calculated fields tied to the given schema, table and row, passing
    /// CalculatedFieldData. If the before-hook vetoes, it returns false without calling the service
    /// or the after-hook. If the call throws, it shows the error and returns false, but the
    /// after-hook still runs.
    /// </summary>
    public bool GetByRelatedTo(string relatedToSchemaName, string relatedToTableName, Guid relatedToSysRowID) {
      bool success = true;
      if (this.OnBeforeAdapterMethod(nameof (GetByRelatedTo))) {
        try {
          this.calculatedFieldBO.GetByRelatedTo(relatedToSchemaName, relatedToTableName, relatedToSysRowID, this.calculatedFieldData);
        }
        catch (Exception ex) {
          ExceptionBox.Show(ex);
          success = false;
        }
        this.OnAfterAdapterMethod(nameof (GetByRelatedTo));
      }
      else
        success = false;
      return success;
    }

    /// <summary>
    /// Same hook and error pattern as GetByRelatedTo, asking the service for a new calculated field
    /// for the given related row.
    /// </summary>
    public bool GetNewCalculatedField(string relatedToSchemaName, string relatedToTableName, Guid relatedToSysRowID) {
      bool success = true;
      if (this.OnBeforeAdapterMethod(nameof (GetNewCalculatedField))) {
        try {
          this.calculatedFieldBO.GetNewCalculatedField(relatedToSchemaName, relatedToTableName, relatedToSysRowID, this.calculatedFieldData);
        }
        catch (Exception ex) {
          ExceptionBox.Show(ex);
          success = false;
        }
        this.OnAfterAdapterMethod(nameof (GetNewCalculatedField));
      }
      else
        success = false;
      return success;
    }

    public bool UpdateCalculatedField() {
      bool success = true;
      if (this.OnBeforeAdapterMethod(nameof (UpdateCalculatedField))) {
        try {
          this.calculatedFieldBO.UpdateCalculatedField(this.calculatedFieldData);
          // Row states are cleared only after a successful update, so the rows are not sent again
          // as changes. If the service throws, this is skipped and the pending edits remain.
          this.calculatedFieldData.AcceptChanges();
        }
        catch (Exception ex) {
          ExceptionBox.Show(ex);
          success = false;
        }
        this.OnAfterAdapterMethod(nameof (UpdateCalculatedField));
      }
      else
        success = false;
      return success;
    }

    public bool CheckFormulaSyntax(string fieldName) {
      bool success = true;
      if (this.OnBeforeAdapterMethod(nameof (CheckFormulaSyntax))) {
        try {
          // Flags each row whose FieldName matches fieldName by KeyCompare as "U" before the set
          // is sent. With rows "A" and "B" and fieldName "B", only "B" is flagged. Non-matching
          // rows keep their RowMod.
          foreach (CalculatedFieldDataSet.CalculatedFieldRow calculatedField in this.CalculatedFieldData.CalculatedField) {
            if (calculatedField.FieldName.KeyCompare(fieldName) == 0)
              calculatedField.RowMod = "U";
          }
          this.calculatedFieldBO.CheckFormulaSyntax(fieldName, this.calculatedFieldData);
        }
        catch (Exception ex) {
          ExceptionBox.Show(ex);
          success = false;
        }
        this.OnAfterAdapterMethod(nameof (CheckFormulaSyntax));
      }
      else
        success = false;
      return success;
    }

    /// <summary>
    /// The sender is later cast to ILaunch to reach its session when a data set is first built.
    /// </summary>
    public CalculatedFieldAdapter(object Sender)
        : base(Sender) { }

    /// <summary>
    /// Disposes the BO and each data set already built, then nulls the fields, but only when
    /// disposing with a BO present. Otherwise only base.Dispose runs.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && this.calculatedFieldBO != null) {
        this.calculatedFieldBO.Dispose();
        if (this._calculatedFieldData != null) {
          this._calculatedFieldData.Dispose();
          this._calculatedFieldData = null;
        }
        if (this._calculatedFieldDataSearch != null) {
          this._calculatedFieldDataSearch.Dispose();
          this._calculatedFieldDataSearch = null;
        }
        if (this._calculatedFieldList != null) {
          this._calculatedFieldList.Dispose();
          this._calculatedFieldList = null;
        }
        if (this._calculatedFieldListSearch != null) {
          this._calculatedFieldListSearch.Dispose();
          this._calculatedFieldListSearch = null;
        }
        this.calculatedFieldBO = null;
      }
      base.Dispose(disposing);
    }
  }
}
