/*
 * Declares P/Invoke entry points into the native common_utils.dll for an analytics client: set it
 * up with an environment and client id, report named events with arrays of name/value pairs,
 * flush, and tear it down. Strings cross as ANSI LPStr and each call returns an int.
 */
using System.Runtime.InteropServices;

namespace BIM.CyteTra
{
  enum GAENV
  {
    ga_env_dev,
    ga_env_test,  // pre
    ga_env_pre,   // pre signed
    ga_env_cn,    // cn
    ga_env_usa    // usa
  }

  enum ProxyMode
  {
    Activated,
    Deactivated,
  }

  enum LinksMode
  {
    Activated,
    Deactivated,
  }

  /// <summary>
  /// UnknownError is declared first and so equals 0, which puts None, the success value, at 1.
  /// </summary>
  enum CommonUtilsHandleResult
  {
    UnknownError,
    //----------------------success---------------
    None,//success
    //---------------------error------------------
    NetworkError,//network error
    ClientIDUnset,//no client id
    InvalidEvent,//invalid event
    InvalidParams,//invalid params
  }

  /// <summary>
  /// Marshalled by value as an element of the array passed to ReportGA.
  /// </summary>
  struct GAParamsC             // GA params structure
  {
    public string Name;        // param name
    public string Value;       // param value
  };



  static class common_utils // common_utils
  {
    [DllImport( "common_utils.dll", CharSet = CharSet.Ansi, SetLastError = true )]
    public static extern int InitGA( GAENV ga_env, [MarshalAs( UnmanagedType.LPStr )] string client_id, [MarshalAs( UnmanagedType.LPStr )] string dcc_name = "Revit" );

    [DllImport( "common_utils.dll", CharSet = CharSet.Ansi, SetLastError = true )]
    public static extern int ReportGA( [MarshalAs( UnmanagedType.LPStr )] string eventreport, [MarshalAs( UnmanagedType.LPArray )] GAParamsC[] GAParamCArray, int eventcount = 1, bool eventdefer = false );

    [DllImport( "common_utils.dll", CharSet = CharSet.Ansi, SetLastError = true )]
    public static extern int FlushGA();

    [DllImport( "common_utils.dll", CharSet = CharSet.Ansi, SetLastError = true )]
    public static extern int DestroyGA();
  }
}
