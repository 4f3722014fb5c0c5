/*
 * Keeps licensing state for the process, mostly in static fields, and talks to an authorization
 * service through a client created and disposed per call. The machine identity sent with every
 * call is a network physical address, or a GUID kept in the registry, computed once. GetStatusInfo
 * fetches license bytes plus an XML status string. It copies the XML attributes into the static
 * fields and posts maintenance, expiry and version messages to the GUI. CreditsForInfo is the only
 * instance-level value, and it raises PropertyChanged so bound views update.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Globalization;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using ALDATO.Annotations;
using System.ComponentModel;
using ALDATO.EcoSystem;

namespace ALDATO.Licensing
{
  /// <summary>
  /// Singleton accessed through Instance; most members are static and share state across the
  /// process.
  /// </summary>
  public class LicenseManager : INotifyPropertyChanged
  {
    static string sUniqueID;
    static string sRegKey;
    static DateTime dtValidUntil;
    static DateTime dtUsageStartedTimeStamp;
    /// <summary>
    /// Both are filled from the status XML in GetStatusInfo and stay at their defaults until that
    /// succeeds.
    /// </summary>
    public static string FirstVendingContext;
    public static int MaxCoverPerRun;

    /// <summary>
    /// Null until the status XML supplies a value or a caller sets one.
    /// </summary>
    int? iCreditsForInfo = null;

    LicenseManager()
    {
    }

    static LicenseManager _instance = null;
    /// <summary>
    /// Passed to every service client constructor as its endpoint name.
    /// </summary>
    static string sAuthorizationServiceEndpoint = "AUTHORIZATION_SERVICE_ENDPOINT";

    public static LicenseManager Instance
    {
      get
      {
        // Lazily created with no lock.
        if (_instance == null)
          _instance = new LicenseManager();

        return _instance;
      }
    }

    public static void DisposeInstance()
    {
      LicenseManager o = _instance;
    }

    public static string RegKey
    {
      get
      {
        return sRegKey;
      }
      set
      {
        sRegKey = value;      
      }
    }

    /// <summary>
    /// Machine identity: the physical address of the first interface that is up, or else a GUID
    /// kept in HKCU under Software\DalbeRix, created on first use.
    /// </summary>
    static string getAMacAddress()
    {
      try
      {
        var mac = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(nic => nic.OperationalStatus == OperationalStatus.Up);
        if ((mac != null) && !string.IsNullOrEmpty(mac.GetPhysicalAddress().ToString()))
          return mac.GetPhysicalAddress().ToString();

        using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\DalbeRix", RegistryKeyPermissionCheck.ReadWriteSubTree))
        {
          string s = rk.GetValue("GDID_ID", null) as string;

          if (s == null)
          {
            s = Guid.NewGuid().ToString("g");
            rk.SetValue("GDID_ID", s, RegistryValueKind.String);
          }

          return s;
        }
      } 
      catch (Exception e)
      {
        // Any failure, including registry access, is rethrown as a general exception with the
        // original kept as the inner exception.
        throw new Exception("Computer not found in network or not accessable.\r\nUninstall / reinstall / restart usually solves this. Sorry for the inconvenience",e);
      }
    }

    public static string UniqueID
    {
      get
      {
        // Computed once per process; network changes after the first read are not reflected.
        if (sUniqueID == null)
          sUniqueID = getAMacAddress();

        return sUniqueID;
      }
    }

    public static DateTime ValidUntil
    {
      get
      {
        return dtValidUntil;
      }
      set
      {
        dtValidUntil = value;
      }
    }

    public static DateTime UsageStartedTimeStamp
    {
      get
      {
        return dtUsageStartedTimeStamp;
      }
      set
      {
        dtUsageStartedTimeStamp = value;
      }
    }

    public static byte[] SecureKeys
    {
      get
      {
        // Each read makes a full service round trip and refreshes the static license fields as a
        // side effect.
        return GetStatusInfo();
      }
    }

    public static byte[] GetStatusInfo()
    {
      byte[] Lizenz;

      using (ALDATO.AuthorizationSvcReference.AuthorizationSvcClient client = new AuthorizationSvcReference.AuthorizationSvcClient(sAuthorizationServiceEndpoint))
      {
        string s;

        // The service returns the license bytes and fills s with an XML status document whose
        // License element carries the attributes read below.
        Lizenz = client.GetStatusInfo(out s, RegKey, UniqueID);
        // Any parse failure, such as a missing attribute or a bad number, is caught. Fields
        // assigned before the failing one keep their new values, later ones keep old values, and
        // the bytes are still returned.
        try
        {
          var doc = XDocument.Parse(s);
          var el = doc.Element("License");

          LicenseManager.ValidUntil = DateTime.Parse(el.Attribute("ValidUntil").Value, null, DateTimeStyles.RoundtripKind);
          LicenseManager.UsageStartedTimeStamp = DateTime.Parse(el.Attribute("UsageStartedTimeStamp").Value, null, DateTimeStyles.RoundtripKind);
          int status = int.Parse(el.Attribute("ServerStatus").Value);
          Instance.CreditsForInfo = int.Parse(el.Attribute("CreditsForInfo").Value);
          FirstVendingContext = el.Attribute("FirstVendingContext").Value;
          MaxCoverPerRun = int.Parse(el.Attribute("MaxCoverPerRun").Value);
          DateTime MinFreeDBVersionDate = DateTime.Parse(el.Attribute("MinFreeDBVersionDate").Value, null, DateTimeStyles.RoundtripKind);

          // Status 1 and 2 both use ValidUntil as the announced time.
          if (status == 1)
            ALDATO.EcoSystem.MessageToGuiProxy.DoMessage(false, "Infrastructure maintenance on {0}. The parser may stop working from that time, but should work again after maintenance. We try to take care of the MaintenanceQueue", ValidUntil.ToLocalTime().ToString("g"));

          if (status == 2)
            ALDATO.EcoSystem.MessageToGuiProxy.DoMessage(false, "System coming down on {0}. The parser will be terminated on this time", ValidUntil.ToLocalTime().ToString("g"));

          // Example: ValidUntil 30.5 days ahead gives "License expires in 30 days". An expired
          // license yields a negative span, which is also under 45 days.
          TimeSpan tv = ValidUntil - DateTime.UtcNow;

          if (tv < TimeSpan.FromDays(45))
            ALDATO.EcoSystem.MessageToGuiProxy.DoMessage(false, "License expires in {0} days", Math.Truncate(tv.TotalDays));

          // Duration makes the span absolute, so the message appears when MinFreeDBVersionDate is
          // more than 10 minutes away in either direction; a date 2 days ahead shows a span of 2
          // days.
          TimeSpan ds = (MinFreeDBVersionDate - DateTime.UtcNow).Duration();
          
          if (ds.TotalMinutes > 10)
            ALDATO.EcoSystem.MessageToGuiProxy.DoMessage(true, "This version of the parser is expiring {0}.\r\nPlease check for updates", ds);
        }
        catch { }
      }

      return Lizenz;
    }

    public static byte[] StartJob(ref int countItems)
    {
      using (ALDATO.AuthorizationSvcReference.AuthorizationSvcClient client = new AuthorizationSvcReference.AuthorizationSvcClient(sAuthorizationServiceEndpoint))
      {
        // countItems goes by reference, so the service can change the count the caller sees.
        return client.JobStart(ref countItems, RegKey, UniqueID);
      }
    }

    public static string CombinedKey
    {
      get
      {
        // Example: RegKey "K" and UniqueID "M" give "K/M", and a null RegKey gives "M". An empty
        // RegKey is not null, so it gives "/M".
        if (RegKey == null)
          return UniqueID;

        return RegKey + "/" + UniqueID; 
      }
    }

    public static void JobDone(int countItems)
    {
      // The local count drops before the service call, so it stays reduced even if the call fails.
      // Example: 100 credits and 7 items give 93, and a null count stays null.
      if (Instance.CreditsForInfo != null)
        Instance.CreditsForInfo = Instance.CreditsForInfo - countItems;

      using (ALDATO.AuthorizationSvcReference.AuthorizationSvcClient client = new AuthorizationSvcReference.AuthorizationSvcClient(sAuthorizationServiceEndpoint))
      {
        client.JobDone(countItems, RegKey, UniqueID);
      }
    }

    public static void RegisterKey()
    {
      // Only null is rejected; an empty key still reaches the service.
      if (sRegKey == null)
        throw new Exception("Please Enter Product Key");

      using (ALDATO.AuthorizationSvcReference.AuthorizationSvcClient client = new AuthorizationSvcReference.AuthorizationSvcClient(sAuthorizationServiceEndpoint))
      {
        client.RegisterKey(RegKey, UniqueID);
      }
    }

    public static void CreditsInfo(out int credits, out DateTime validationDate, out string name, out string email, out DateTime creation, out DateTime usageStarted, out string firstVendingContext)
    {
      using (ALDATO.AuthorizationSvcReference.AuthorizationSvcClient client = new AuthorizationSvcReference.AuthorizationSvcClient(sAuthorizationServiceEndpoint))
      {
        // The registration key identifies the caller when set; otherwise the machine identity
        // does.
        string k = RegKey ?? UniqueID;

        client.GetCreditsInfo(out credits, out validationDate, out name, out email, out creation, out usageStarted, out firstVendingContext, k);
      }
    }

    /// <summary>
    /// Same lookup as the longer overload; name, email, dates and vending context are fetched and
    /// discarded.
    /// </summary>
    public static void CreditsInfo(out int credits, out DateTime validationDate)
    {
      using (ALDATO.AuthorizationSvcReference.AuthorizationSvcClient client = new AuthorizationSvcReference.AuthorizationSvcClient(sAuthorizationServiceEndpoint))
      {
        string k = RegKey ?? UniqueID;
        string n;
        string e;
        DateTime creation;
        DateTime usageStart;
        string usedVendingContext;

        client.GetCreditsInfo(out credits, out validationDate, out n, out e, out creation, out usageStart, out usedVendingContext, k);
      }
    }


    public int? CreditsForInfo
    {
      get
      {
        return iCreditsForInfo;
      }
      set
      {
        // Equal values, including null to null, return early and raise no event.
        if (value == iCreditsForInfo)
          return;

        iCreditsForInfo = value;
        OnPropertyChanged("CreditsForInfo");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copying the handler first keeps a subscriber removed after the null check from causing a
      // null invocation.
      PropertyChangedEventHandler propertyChanged = PropertyChanged;
      if (propertyChanged != null)
        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

  }
}
