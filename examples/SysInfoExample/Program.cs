// Does the part of the native system information program: creates PrxSysInfoNet, hands it a
// report file as a COM object and writes the report of this machine to a text file.
// Usage: SysInfoExample <report file> [SQL instance [database]]; the database is reached with
// Windows authentication, which under Mono fails at the connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Proxy.Utility.PrxSysInfoNetLib;

class ReportFile : IPrxReportFile2
{
    private readonly TextWriter writer;
    public readonly List<string> Issues = new List<string>();

    public ReportFile(TextWriter writer)
    {
        this.writer = writer;
    }

    /// <summary>
    /// This report file as the native program hands it in: a COM object.
    /// </summary>
    public IPrxReportFile2 AsComObject()
    {
        IntPtr unknown = Marshal.GetComInterfaceForObject(this, typeof(IPrxReportFile2));
        try
        {
            return (IPrxReportFile2)Marshal.GetTypedObjectForIUnknown(unknown, Type.GetType("System.__ComObject"));
        }
        finally
        {
            Marshal.Release(unknown);
        }
    }

    public void OutputMajorHeading(string heading) { writer.WriteLine(); writer.WriteLine("==== {0} ====", heading); }
    public void OutputMinorHeading(string heading) { writer.WriteLine(); writer.WriteLine("---- {0} ----", heading); }
    public void OutputSectionHeading(string name, string subHeading, int indent) { writer.WriteLine("{0}[{1}] {2}", new string(' ', indent), name, subHeading); }
    public void OutputString(string name, string value, int indent) { writer.WriteLine("{0}{1}: {2}", new string(' ', indent), name, value); }
    public void OutputBoolean(string name, bool value, int indent) { OutputString(name, value ? "Yes" : "No", indent); }
    public void OutputLong(string name, int value, int indent) { OutputString(name, value.ToString(), indent); }
    public void OutputMessage(string message) { writer.WriteLine(message); }
    public void AddPossibleIssue(string issue) { Issues.Add(issue); }
    public void DumpCertificateSecurityDescriptor(string storeName, string thumbprint) { OutputString("Private key of", storeName + "/" + thumbprint, 0); }
}

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("Usage: SysInfoExample <report file> [SQL instance [database]]");
            return 2;
        }
        string Arg(int i, string missing) => args.Length > i ? args[i] : missing;

        using (StreamWriter writer = new StreamWriter(args[0]))
        using (PrxSysInfoNet sysInfo = new PrxSysInfoNet())
        {
            ReportFile report = new ReportFile(writer);
            // IIS first: the certificate section then also checks the certificates its bindings name.
            var sections = new (string, Action)[]
            {
                ("IIS", () => sysInfo.DoIISReporting(report.AsComObject())),
                ("Certificates", () => sysInfo.DoCertificateReporting(report.AsComObject(), "")),
                ("Events", () => sysInfo.DoEventReporting(report.AsComObject())),
                ("SQL", () => sysInfo.DoSQLReporting(report.AsComObject(), Arg(1, "localhost"), Arg(2, ""), 0, "", "")),
            };
            foreach (var (name, section) in sections)
            {
                try
                {
                    section();
                }
                catch (Exception ex)
                {
                    // A failed call of the COM server: the native program notes it and goes on.
                    report.OutputString(name + " reporting failed", ex.GetType().Name + ": " + ex.Message, 0);
                }
            }
            sysInfo.Deinitialize();

            report.OutputMajorHeading("Possible Issues");
            report.Issues.ForEach(report.OutputMessage);
        }
        Console.WriteLine("Report written to " + args[0]);
        return 0;
    }
}
