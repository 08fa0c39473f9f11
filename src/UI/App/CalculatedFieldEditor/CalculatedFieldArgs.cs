/*
 * Carries the related row, attribute class and field name that a calculated field editor form is
 * opened with, and starts that form through the process caller.
 */
using System;
using Ice.Lib.Framework;

namespace Erp.UI.App.CalculatedFieldEditor {
  [Serializable]
  public class CalculatedFieldArgs : LaunchFormOptions {
    public static string PROCESS_NAME = "Erp.UI.CalculatedFieldEditor";
    public string attrClassID = null;
    public string calculatedFieldName = null;
    public object sender = null;
    public string relatedToSchemaName = string.Empty;
    public string relatedToTableName = string.Empty;
    public Guid relatedToSysRowID = Guid.Empty;

    public CalculatedFieldArgs(object sender, string schemaName, string tableName,
      Guid foreignSysRowID, string classID, string fieldName) {
      this.relatedToSchemaName = schemaName;
      this.relatedToTableName  = tableName;
      this.relatedToSysRowID   = foreignSysRowID;
      this.attrClassID         = classID;
      this.calculatedFieldName = fieldName;
      // Sets the inherited launch option that suppresses the form's search.
      this.SuppressFormSearch  = true;
      this.sender = sender;
    }

    /// <summary>
    /// Builds the options from the same arguments and launches the process named by PROCESS_NAME,
    /// returning whatever LaunchForm returns.
    /// </summary>
    public static object Start(object sender, string schemaName, string tableName,
      Guid foreignSysRowID, string classID, string fieldName) {
      return ProcessCaller.LaunchForm(sender, PROCESS_NAME, new CalculatedFieldArgs(sender, schemaName,
           tableName, foreignSysRowID, classID, fieldName));
    }
  }
}
