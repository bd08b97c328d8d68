using System.Runtime.InteropServices;

namespace Proxy.Utility.PrxSysInfoNetLib {
  /// <summary>
  /// What the native system information program calls on PrxSysInfoNet.
  /// </summary>
  [ComVisible(true)]
  public interface IPrxSysInfoNet2
  {
    void Deinitialize();
    void DoCertificateReporting(IPrxReportFile2 ReportFile, string gwsCertThumbprint);
    void DoEventReporting(IPrxReportFile2 ReportFile);
    void DoIISReporting(IPrxReportFile2 ReportFile);
    bool DoSQLReporting(IPrxReportFile2 ReportFile, string SQLInstance, string SQLDatabase, int SQLAuthenticationType, string Username, string Password);
  }

  /// <summary>
  /// The native program's report file, handed in as a COM object: headings, name/value lines
  /// at an indent, messages and possible issues. (The interface id of its type library is not in
  /// the repository; this one is this declaration's own.)
  /// </summary>
  [ComImport]
  [Guid("262E1337-17F5-46C5-B189-806A3D2DAFFF")]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface IPrxReportFile2
  {
    void OutputMajorHeading(string heading);
    void OutputMinorHeading(string heading);
    void OutputSectionHeading(string name, string subHeading, int indent);
    void OutputString(string name, string value, int indent);
    void OutputBoolean(string name, bool value, int indent);
    void OutputLong(string name, int value, int indent);
    void OutputMessage(string message);
    void AddPossibleIssue(string issue);
    void DumpCertificateSecurityDescriptor(string storeName, string thumbprint);
  }
}
