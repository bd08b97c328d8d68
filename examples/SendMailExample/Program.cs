// Does the gateway's part for the mail sender (035), a COM class: it creates EvvorioSendMail, hands
// it the gateway's log sink, sets the server and the mail through IEvvorioSendMail and sends one
// mail. Send reports failures to the sink, which prints each line it receives, and throws them on.
// Usage: SendMailExample <SMTP host> <port> <sender> <recipients, comma-separated> <subject>
using System;
using Proxy.Interface.Log;
using Proxy.Utility.FenvoVan;

class ConsoleSink : IParentDiagnosticLogSink
{
    public int Lines;

    public void WriteLine(string message)
    {
        Lines++;
        Console.WriteLine("Log sink: " + message);
    }
}

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 5)
        {
            Console.Error.WriteLine("Usage: SendMailExample <SMTP host> <port> <sender> <recipients, comma-separated> <subject>");
            return 2;
        }

        ConsoleSink sink = new ConsoleSink();
        IEvvorioSendMail mail = new EvvorioSendMail();
        mail.Logger = sink;
        mail.host = args[0];
        mail.port = int.Parse(args[1]);
        mail.from = args[2];
        mail.to = args[3];
        mail.subject = args[4];
        mail.body = "<p>Sent by the gateway's mail sender at " + DateTime.Now + ".</p>";
        try
        {
            mail.Send();
        }
        catch (Exception e)
        {
            Console.WriteLine("Not sent: " + e.Message);
            return 1;
        }

        Console.WriteLine("Sent to " + args[3] + "; the log sink received " + sink.Lines + " lines.");
        return 0;
    }
}
