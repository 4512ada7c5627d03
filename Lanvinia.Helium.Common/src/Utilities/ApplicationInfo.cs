using System;

namespace Lanvinia.Helium.Common.Utilities
{
  /// <summary>
  /// Encapsulates properties of the core.
  /// </summary>
  public class ApplicationInfo
  {
    private static ApplicationInfo instance = null;
    private string _version;
    private string _serverVersion;
    private string _licenseTerm;
    private string _licensee;
    /// <summary>
    /// The user count starts at zero until a caller sets it.
    /// </summary>
    private int _numUsers;
    private string _expireDate;
    private string _supportExpireDate;
    private bool _serverUseAllowed;

    /// <summary>
    /// The private constructor keeps Instance as the only way to get an object.
    /// </summary>
    private ApplicationInfo()
    {
    }

    /// <summary>
    /// ApplicationInfo is a singleton
    /// </summary>
    public static ApplicationInfo Instance
    {
      get
      {
        // The lazy creation has no lock, so two threads reading Instance for the first time can
        // each build a separate object, and values set on one are lost.
        if (instance == null)
        {
          instance = new ApplicationInfo();
        }
        return instance;
      }
    }

    /// <summary>
    /// The version of this application
    /// </summary>
    public string Version
    {
			get { return _version; }
			set { _version = value; }
    }

    /// <summary>
    /// The version of the server
    /// </summary>
    public string ServerVersion
    {
			get { return _serverVersion; }
			set { _serverVersion = value; }
    }

    /// <summary>
    /// Description of the licensing terms
    /// </summary>
    public string LicenseTerm
    {
			get { return _licenseTerm; }
			set { _licenseTerm = value; }
    }

    /// <summary>
    /// The name of the intended licensing party
    /// </summary>
    public string Licensee
    {
			get { return _licensee; }
			set { _licensee = value; }
    }

    /// <summary>
    /// The number of users allowed on the server
    /// </summary>
    public int NumUsers
    {
			get { return _numUsers; }
			set { _numUsers = value; }
    }

    /// <summary>
    /// Dates are held as strings and never parsed here, so any format passes through unchanged.
    /// </summary>
    public string ExpireDate
    {
			get { return _expireDate; }
			set { _expireDate = value; }
    }

    public string SupportExpireDate
    {
			get { return _supportExpireDate; }
			set { _supportExpireDate = value; }
    }

    public bool ServerUseAllowed
    {
			get { return _serverUseAllowed; }
			set { _serverUseAllowed = value; }
    }
  }
}
