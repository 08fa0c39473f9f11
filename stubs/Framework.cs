// Stand-in for the client framework: only the members that the project calls, with no security,
// translations or class attributes.
using System;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Ice.Bpm.Context;
using Ice.Core;
using Ice.Lib.Searches;

namespace Ice.Core {
  public class Session {
  }
}

namespace Ice.Bpm.Context {
  public class ContextDataSet : DataSet {
  }
}

namespace Ice.Lib {
  public static class EpiString {
    public static string GetString(string text) { return text; }
  }
}

namespace Ice.Lib.Searches {
  public enum SearchDataSetMode { List, Search }
}

namespace Ice.Lib.ClassAttribute {
  public static class ClassAttributeHandler {
    public static void GetAttributes(DataSet dataSet, string className, string nameSpace, Session session) {
    }
  }
}

namespace Ice.Lib.Framework {
  public interface ILaunch {
    object Session { get; }
  }

  public enum DataSetMode { ListDataSet, DataDataSet }

  public class AdapterMethodEventArgs : CancelEventArgs {
    public string MethodName;

    public AdapterMethodEventArgs(string methodName) { this.MethodName = methodName; }
  }

  public abstract class EpiBaseAdapter : IDisposable {
    protected object sender;

    public event EventHandler<AdapterMethodEventArgs> BeforeAdapterMethod;

    public event EventHandler<AdapterMethodEventArgs> AfterAdapterMethod;

    protected EpiBaseAdapter(object sender) { this.sender = sender; }

    public Session Session { get { return (Session) ((ILaunch) this.sender).Session; } }

    protected abstract string primaryTable { get; }

    protected abstract string primaryColumn { get; }

    protected abstract string startsWithColumn { get; }

    protected abstract string like { get; }

    protected abstract string searchFormName { get; }

    protected abstract string serviceNamespace { get; }

    public abstract string BusinessObjectName { get; }

    public abstract object BusinessObject { get; }

    public abstract ContextDataSet BpmContext { get; set; }

    public abstract DataSet GetCurrentSearchDataSet(SearchDataSetMode dsMode);

    public abstract DataSet GetCurrentDataSet(DataSetMode dsMode);

    protected abstract void OnCreateImpl();

    protected abstract void onBOConnect();

    public void BOConnect() {
      this.OnCreateImpl();
      this.onBOConnect();
    }

    // A before-hook that sets Cancel vetoes the call.
    protected bool OnBeforeAdapterMethod(string methodName) {
      AdapterMethodEventArgs args = new AdapterMethodEventArgs(methodName);
      this.BeforeAdapterMethod?.Invoke(this, args);
      return !args.Cancel;
    }

    protected void OnAfterAdapterMethod(string methodName) {
      this.AfterAdapterMethod?.Invoke(this, new AdapterMethodEventArgs(methodName));
    }

    protected void setDSExtendedPropsForSecurity(DataSet dataSet) {
    }

    public void Dispose() {
      this.Dispose(true);
    }

    protected virtual void Dispose(bool disposing) {
    }
  }

  public static class ExceptionBox {
    /// <summary>
    /// This writes only the message to standard error. The client's ExceptionBox shows a dialog.
    /// </summary>
    public static void Show(Exception ex) { Console.Error.WriteLine(ex.Message); }
  }

  public static class WCFServiceSupport {
    /// <summary>
    /// This ignores the session and path and builds the implementation in process. The client's
    /// version opens a service channel.
    /// </summary>
    public static T CreateImpl<T>(Session session, string uriPath) where T : new() { return new T(); }
  }

  [Serializable]
  public class LaunchFormOptions {
    public bool SuppressFormSearch;
  }

  public static class ProcessCaller {
    // Shows the form of the process's assembly whose constructor takes the launch object.
    public static object LaunchForm(object sender, string processName, object launchObject) {
      foreach (Type type in Assembly.Load(processName).GetExportedTypes()) {
        if (type.IsSubclassOf(typeof(Form)) && type.GetConstructor(new Type[] { launchObject.GetType() }) != null) {
          Form form = (Form) Activator.CreateInstance(type, launchObject);
          form.Show();
          return form;
        }
      }
      return null;
    }
  }
}
