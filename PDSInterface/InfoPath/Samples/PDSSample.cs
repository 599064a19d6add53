/*
 * Exposes a COM-visible object whose public string methods a hosting form can call from script to
 * work with a PDS server. GetText echoes its argument, and every PDS method passes its XML string
 * to a single shared PDSAccess field and returns that field's string result. The object also
 * implements the COM safety and site interfaces. The host calls SetSite, which takes two URL
 * security managers from the site's service provider, and IsDataUrlAllowed then uses them to
 * compare the security ID of the hosting solution with that of a URL. PDSLogin runs this check
 * only once both managers are set, so a call made before SetSite skips it.
 */
using System;
using System.Xml;

//Custom Code
using PDSInterface;
//End Custom Code

namespace InfoPath.Samples
{
#region Interface ICLRSample
  /// <summary>
  /// The fixed GUID gives COM clients a stable interface ID to query for.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(true)]
  [System.Runtime.InteropServices.GuidAttribute("8FE76695-46F5-4f07-870D-89EA84B67BC1")]
  public interface ICLRSample
  {
     /// <summary>
     /// Returns the text given in sDataURL with a note appended.
     /// </summary>
     string GetText(string sDataURL);
  }
#endregion

#region Class ICLRSampleImpl
  /// <summary>
  /// SetSite must supply the security managers before any URL check can run, and the finalizer
  /// releases the COM objects still held in fields.
  /// </summary>
  public class PDSSample : ICLRSample, IObjectSafety, IObjectWithSite
  {
    /* Constants and objects required for IObjectSafety authentication */

    private const uint INTERFACESAFE_FOR_UNTRUSTED_CALLER = 1;
    private const uint INTERFACESAFE_FOR_UNTRUSTED_DATA = 2;
    /// <summary>
    /// URL action passed to ProcessUrlAction when the solution and the URL have different security
    /// IDs.
    /// </summary>
    private const uint URLACTION_CROSS_DOMAIN_DATA = 0x1406;
    /// <summary>
    /// Policy value meaning allowed; IsDataUrlAllowed tests the returned byte against 0, which is
    /// this value.
    /// </summary>
    private const byte URLPOLICY_ALLOW = 0x0;
    private const byte URLPOLICY_QUERY = 0x1;
    /// <summary>
    /// Starting policy in IsDataUrlAllowed, so if ProcessUrlAction does not overwrite the byte, the
    /// URL stays denied.
    /// </summary>
    private const byte URLPOLICY_DISALLOW = 0x3; 
    /// <summary>
    /// Size of each buffer handed to GetSecurityId, and the upper bound of the byte comparison
    /// loop.
    /// </summary>
    private const uint MAX_SIZE_SECURITY_ID = 512;
    /// <summary>
    /// Flag that asks ProcessUrlAction not to show UI while it decides.
    /// </summary>
    private const uint PUAF_NOUI = 0x00000001;

    // Safety options supported and enabled 
    private uint m_uintCurrentSafety;
    /// <summary>
    /// m_uintSupportedSafety is set once in the constructor; m_uintCurrentSafety starts at 0 and
    /// changes only in SetInterfaceSafetyOptions.
    /// </summary>
    private uint m_uintSupportedSafety;

    /// <summary>
    /// Site from SetSite, held with an extra COM reference so GetSite can query it and so it can be
    /// released when replaced or finalized.
    /// </summary>
    private object m_pUnkSite;

    // Interface pointer required for checking trust in the current domain
    private IInternetHostSecurityManager m_oInternetHostSecurityManager;

    // Interface pointer required for checking trust in the domain where solution is located
    private IInternetSecurityManager m_oInternetSecurityManager;

    /// <summary>
    /// Written by LoadData: a new document when the URL passes the check, otherwise null.
    /// </summary>
    private System.Xml.XmlDocument m_domExternalData = null;
    
    //Custom Code
    private PDSAccess pdsInterface = new PDSAccess();
    //End Custom Code

    public PDSSample()
    {
      // Both safety flags are supported: 1 | 2 = 3.
      m_uintSupportedSafety = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
    }

    /// <summary>
    /// Runs on the finalizer thread at a time the garbage collector picks, releasing a reference on
    /// each COM field that is not null.
    /// </summary>
    ~PDSSample()
    {
      if (m_pUnkSite != null)
        System.Runtime.InteropServices.Marshal.Release(System.Runtime.InteropServices.Marshal.GetIUnknownForObject(m_pUnkSite));

      if (m_oInternetHostSecurityManager != null)
        System.Runtime.InteropServices.Marshal.Release(System.Runtime.InteropServices.Marshal.GetIUnknownForObject(m_oInternetHostSecurityManager));

      if (m_oInternetSecurityManager != null)
        System.Runtime.InteropServices.Marshal.Release(System.Runtime.InteropServices.Marshal.GetIUnknownForObject(m_oInternetSecurityManager));
    }

    /// <summary>
    /// Returns the text given in sDataURL with a note appended.
    /// </summary>
    public string GetText(string sDataURL)
    {
      // A null sDataURL concatenates as an empty string, so the result is then just the note.
      return sDataURL + " -> Is what you typed!";
    }

//Custom code begin

    /**
     * GetTemplateNames - Gets a list of the templates in PDS
     * Returns: String - Template list in XML:
     *  <TemplateName>
     *    <UID>00000000-0000-0000-0000-000000000001</UID>
     *    <Name>Template Project</Name>
     *    <K00000000-0000-0000-0000-000000000001/>
     *  </TemplateName>
     */
    public string GetTemplateNames()
    {
      // Forwarded to the shared PDSAccess instance, and its string is returned unchanged.
      return pdsInterface.GetTemplateNames();
    }

    /**
     * GetResources - Gets a list of the resources in PDS
     * Returns: String - List in XML:
     *  <Resource>
     *    <UID>00000000-0000-0000-0000-000000000001</UID>
     *    <Name>Resource Name</Name>
     *    <K00000000-0000-0000-0000-000000000001/>
     *  </Resource>
     */
    public string GetResources()
    {
      return pdsInterface.GetResources();
    }

    /**
     * PDSLogin - Logs on to a PDS Server
     * Parameters: String - URL of PDS server
     * Returns: String - "0" if connected, "-1" is connection failed, "-2" if hostname doesn't exist
     */
    public string PDSLogin(string serverURL)
    {
      // The URL check needs both managers from SetSite; without a site they are null and the logon
      // goes ahead unchecked.
      if (m_oInternetHostSecurityManager != null && m_oInternetSecurityManager != null)
      {
        if (!IsDataUrlAllowed(serverURL))
        {
          // Returned when the security IDs differ and the host policy does not allow cross-domain
          // data; PDSAccess is not contacted.
          return "-2";
        }
      }
      return pdsInterface.ServerLogon(serverURL);
    }

    /**
     * GetOutlineCodeNames - Gets a list of the outline code names in PDS
     * Returns: String - List in XML:
     *  <OutlineCodeName>
     *    <UID>00000000-0000-0000-0000-000000000001</UID>
     *    <Name>Code name</Name>
     *    <K00000000-0000-0000-0000-000000000001/>
     *  </OutlineCodeName>
     */
    public string GetOutlineCodeNames()
    {
      return pdsInterface.GetOutlineCodeNames();
    }

    /**
     * GetOutlineCodeValues - Gets a list of values for a given outline code
     * Parameters: String - Outline Code UID
     * Returns: String - List in XML:
     *  <OutlineCodeValue>
     *    <UID>00000000-0000-0000-0000-000000000001</UID>
     *    <Name>Lookup value Name</Name>
     *    <K00000000-0000-0000-0000-000000000001/>
     *  </OutlineCodeValue>
     */
    public string GetOutlineCodeValues(string valName)
    {
      return pdsInterface.GetOutlineCodeValues(valName);
    }

    /**
     * CreateProj - Creates a project in PDS
     * Parameters: String - Project to create in XML:
     *  <ProjectName>Test Proj</ProjectName>
     *  <ProjectOrgNode>00000000-0000-0000-0000-000000000001</ProjectOrgNode> (Project type)
     *  <TemplateProjectID>00000000-0000-0000-0000-000000000001</TemplateProjectID>
     * Returns: String - "0" if project created, other on error
     */
    public string CreateProj(string projParam)
    {
      try
      {
        // Only this PDS method catches exceptions.
        return pdsInterface.CreateProject(projParam);
      }
      catch (Exception e)
      {
        // Any exception becomes a string of its message and stack trace joined by " ** ", so the
        // caller gets a string instead of a COM error.
        return e.Message + " ** " + e.StackTrace;
      }
    }

    /**
     * AddTasks - Adds tasks to the previously created project
     * Parameters: String - Task list in XML
     *  <Task>
     *    <Name>This is the task name</Name>
     *    <Duration>30d</Duration>
     *  </Task>
     * Returns: String - "0" if project created, other on error
     */
    public string AddTasks(string taskParam)
    {
      // Not wrapped in try/catch, so exceptions from PDSAccess reach the COM caller as a failure.
      return pdsInterface.AddTasks(taskParam);
    }

    /**
     * AddResources - Adds resources to the previously created project
     * Parameters: String - List of resources to add in XML
     *  <Resource>
     *    <ResourceUID>{00000000-0000-0000-0000-000000000001}</ResourceUID>
     *    <ResourceName>Resource 1</ResourceName>
     *  </Resource>
     * Returns: String - "0" if project created, other on error
     */
    public string AddResources(string resParams)
    {
      return pdsInterface.AddResources(resParams);
    }

    /**
     * SetOutlineCodes - Sets the outline code values for the given project
     * Parameters: String - List of values in XML
     *  <OutlineCode>
     *    <GUID value="{00000000-0000-0000-0000-000000000001}"/>
     *    <Value value="{00000000-0000-0000-0000-000000000001}"/>
     *  </OutlineCode>
     * Returns: String - "0" if project created, other on error
     */
    public string SetOutlineCodes(string codeParam)
    {
      return pdsInterface.SetOutlineCodes(codeParam);
    }

//Custom code end

    #region IObjectSafety members and helpers

    private object LoadData(string sDataURL)
    {
        // IsDataUrlAllowed calls both manager fields, so without a prior SetSite this throws
        // NullReferenceException.
        if (IsDataUrlAllowed(sDataURL))
        {
            m_domExternalData = new System.Xml.XmlDocument();
            // The field is assigned before Load, so a failed fetch or parse leaves it holding the
            // new empty document while the exception propagates.
            m_domExternalData.Load(sDataURL);
        }
        else
        {
            m_domExternalData = null;
            throw new System.UnauthorizedAccessException();
        }

        return m_domExternalData;
    }

    /// <summary>
    /// Returns true when the solution and the URL have identical security IDs, or when the host's
    /// cross-domain policy allows the URL.
    /// </summary>
    private bool IsDataUrlAllowed(string sDataURL)
    {
        bool bSameDomain = false;
        byte[] pZoneId;
        uint dwZoneId;
        byte[] pSecManId;
        uint dwSecManId;
        byte policy = URLPOLICY_DISALLOW;

        pZoneId = new byte[MAX_SIZE_SECURITY_ID];
        // Goes in as the buffer size, 512, and comes back as the number of bytes written.
        dwZoneId = (uint) pZoneId.Length;

        //Security Id aka Security zone of the solution. Expected to be passed to the data source
        m_oInternetHostSecurityManager.GetSecurityId(pZoneId, ref dwZoneId, 0);

        pSecManId = new byte[MAX_SIZE_SECURITY_ID];
        dwSecManId = (uint) pSecManId.Length;

        //Security Id aka Security zone of the data source
        m_oInternetSecurityManager.GetSecurityId(sDataURL, pSecManId, ref dwSecManId, 0);
      
        //If both zones are the same, no security restrictions apply
        if (dwZoneId == dwSecManId)
        {
            uint i;
            // The 512 cap keeps the index inside both buffers; two 12-byte IDs that match in every
            // byte leave i at 12.
            for (i = 0; i < dwZoneId && i < MAX_SIZE_SECURITY_ID; i++)
            {
                if (pZoneId[i] != pSecManId[i])
                    break;
            }
            // i equals dwZoneId only when no byte differed; if dwZoneId exceeded 512, the cap
            // stops i at 512 and the IDs count as different.
            if(i == dwZoneId)
                bSameDomain = true;
        }
      
        // Host security manager checks the cross-domain security to see if the Solution can trust the data source.
        if (!bSameDomain)
        {
            // The policy byte is written in place, and its size from Marshal.SizeOf is 1.
            m_oInternetHostSecurityManager.ProcessUrlAction(URLACTION_CROSS_DOMAIN_DATA, ref policy, (uint)System.Runtime.InteropServices.Marshal.SizeOf(policy), 
                0, 0, PUAF_NOUI, 0);
            // 0 is URLPOLICY_ALLOW; query (1) or disallow (3) leaves the URL denied.
            if(policy == 0)
                bSameDomain = true;
        }

        return bSameDomain;
    }

    public void GetInterfaceSafetyOptions(ref Guid iid, out uint optionsSupported, out uint optionsEnabled)
    {
      // Reports the supported mask 3 for every interface ID, both as supported and as enabled.
      optionsSupported = m_uintSupportedSafety;
      optionsEnabled = m_uintSupportedSafety;
    }

    public void SetInterfaceSafetyOptions(ref Guid iid, uint optionsSetMask, uint optionsEnabled)
    {
      // Rejects any bit outside the supported mask: mask 4 gives 4 & 3 = 0, which is not 4, so it
      // throws.
      if ((optionsSetMask & m_uintSupportedSafety) != optionsSetMask) {
        throw new Exception();
      }
      // Only the masked bits change: with current 0, mask 3 and enabled 1, the result is (0 & ~3)
      // | (3 & 1) = 1.
      m_uintCurrentSafety = (m_uintCurrentSafety & (~optionsSetMask)) | (optionsSetMask & optionsEnabled);
    }

    public void SetSite(object pUnkSite)
    {
        // The new site gets its reference before the old one is released, so setting the same site
        // again never drops its count to zero in between.
        if (pUnkSite != null)
            System.Runtime.InteropServices.Marshal.AddRef(System.Runtime.InteropServices.Marshal.GetIUnknownForObject(pUnkSite));

        if (m_pUnkSite != null)
            System.Runtime.InteropServices.Marshal.Release(System.Runtime.InteropServices.Marshal.GetIUnknownForObject(m_pUnkSite));

        m_pUnkSite = pUnkSite;
        // A null site clears the stored site but leaves both security manager fields as they were.
        if (pUnkSite == null)
            return;

        object ptr1, ptr2;
        // Casts to the COM IServiceProvider declared in this file, not System.IServiceProvider; a
        // site without it makes the cast throw InvalidCastException.
        IServiceProvider sp = (IServiceProvider)pUnkSite;

        Guid serviceId = new Guid("79eac9ee-baf9-11ce-8c82-00aa004ba90b"); //SID_SInternetSecurityManager
        Guid riid = new Guid("79eac9ee-baf9-11ce-8c82-00aa004ba90b"); //IID_IInternetSecurityManager

        // For each manager the service ID and the interface ID are the same GUID, and the returned
        // object is cast with no null check.
        sp.QueryService(ref serviceId, ref riid, out ptr2);

        m_oInternetSecurityManager = (IInternetSecurityManager)ptr2;   

        Guid serviceId2 = new Guid("3af280b6-cb3f-11d0-891e-00c04fb6bfc4");//SID_SInternetHostSecurityManager
        Guid riid2 = new Guid("3af280b6-cb3f-11d0-891e-00c04fb6bfc4");     //IID_IInternetHostSecurityManager
        
        sp.QueryService(ref serviceId2, ref riid2, out ptr1);

        m_oInternetHostSecurityManager = (IInternetHostSecurityManager)ptr1;
    }

    public void GetSite(ref Guid iid, out IntPtr ppvSite)
    {
      if (m_pUnkSite != null) 
      {
        // GetIUnknownForObject returns a counted pointer, released once QueryInterface has filled
        // ppvSite.
        IntPtr pUnk = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(m_pUnkSite);
        System.Runtime.InteropServices.Marshal.QueryInterface(pUnk, ref iid, out ppvSite);
        System.Runtime.InteropServices.Marshal.Release(pUnk);
      } 
      else 
      {
        // With no site, the COMException reaches the caller as a failure HRESULT.
        throw new System.Runtime.InteropServices.COMException();
      }
    }
    #endregion
  }
#endregion

#region Interface IInternetSecurityManager
  /// <summary>
  /// Methods must keep the native vtable order after IUnknown, so the parameterless entries hold
  /// the slots around GetSecurityId, the only one called.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  [System.Runtime.InteropServices.Guid("79eac9ee-baf9-11ce-8c82-00aa004ba90b")]
  [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]		
  [System.Runtime.InteropServices.ComImport()]
  public interface IInternetSecurityManager
  {
    void SetSecuritySite ();
    void GetSecuritySite ();
    void MapUrlToZone ();
    /// <summary>
    /// The URL is marshalled as a wide string, and pcbSecurityId is the buffer size in and the byte
    /// count out.
    /// </summary>
    void GetSecurityId([System.Runtime.InteropServices.MarshalAs (System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pwszUrl, [System.Runtime.InteropServices.MarshalAs (System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pbSecurityId, ref uint pcbSecurityId, uint dwReserved);
    void ProcessUrlAction ();
    void QueryCustomPolicy ();
    void SetZoneMapping();
    void GetZoneMappings();
  }
#endregion

#region Interface IInternetHostSecurityManager
  [System.Runtime.InteropServices.ComVisible(false)]
  [System.Runtime.InteropServices.Guid("3af280b6-cb3f-11d0-891e-00c04fb6bfc4")]
  [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]		
  [System.Runtime.InteropServices.ComImport()]
  public interface IInternetHostSecurityManager
  {
    /// <summary>
    /// Same in/out byte count as the other GetSecurityId, but for the hosting solution, with no
    /// URL.
    /// </summary>
    void GetSecurityId([System.Runtime.InteropServices.MarshalAs (System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pbSecurityId, ref uint pcbSecurityId, uint dwReserved);
    /// <summary>
    /// IsDataUrlAllowed passes a one-byte policy, no context and the no-UI flag.
    /// </summary>
    void ProcessUrlAction(uint dwAction, ref byte pPolicy, uint cbPolicy, byte pContext, uint cbContext, uint dwFlags, uint dwReserved);
    void QueryCustomPolicy(ref Guid iid, ref byte ppPolicy, uint pcbPolicy, byte pContext, uint cbContext, uint dwReserved);
  }
#endregion

#region Interface IObjectSafety
  /// <summary>
  /// The host calls this to learn whether the object is safe for untrusted callers and data.
  /// </summary>
  [System.Runtime.InteropServices.Guid("CB5BDC81-93C1-11cf-8F20-00805F2CD064")]
  [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
  [System.Runtime.InteropServices.ComImport()]
  public interface IObjectSafety
  {
    void GetInterfaceSafetyOptions(ref Guid iid, out uint optionsSupported, out uint optionsEnabled);
    void SetInterfaceSafetyOptions(ref Guid iid, uint optionsSetMask, uint optionsEnabled);
  }
#endregion

#region Interface IObjectWithSite
  /// <summary>
  /// The host calls SetSite with its site object, and GetSite returns that site for a requested
  /// interface.
  /// </summary>
  [System.Runtime.InteropServices.ComImport()]
  [System.Runtime.InteropServices.Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352")]  
  [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
  public interface IObjectWithSite
  {
    void SetSite([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pUnkSite);
    void GetSite(ref Guid iid, out IntPtr ppvSite);
  }
#endregion

#region Interface IServiceProvider
  /// <summary>
  /// Distinct from System.IServiceProvider; QueryService returns the object that a site provides
  /// for a service ID and interface ID.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  [System.Runtime.InteropServices.Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]  
  [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
  [System.Runtime.InteropServices.ComImport()]
  public interface IServiceProvider
  {
    void QueryService(ref Guid guidService, ref Guid riid, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out object ppvObject);
  }
#endregion
}
