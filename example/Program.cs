using System;
using System.Windows.Forms;
using Erp.UI.App.CalculatedFieldEditor;
using Ice.Core;
using Ice.Lib.Framework;

namespace Erp.Example {
  // The host's part alone: a session, and the screen that launches the editor on a record.
  public class Caller : ILaunch {
    public object Session { get; } = new Session();

    public static void Main(string[] args) {
      Application.Run((Form) CalculatedFieldArgs.Start(new Caller(), "Erp", "Customer", Guid.NewGuid(), "", args.Length > 0 ? args[0] : "Total"));
    }
  }
}
