/*
 * Console entry point that starts the file logger, prints the assembly banner, parses the mode and
 * bundle context from the arguments, and runs BundleSettings. It returns 0 only when Run completes
 * without throwing. Argument errors print the message and usage, while other failures print the
 * message chain and point to the log, and all of these return 1.
 */
using System;

namespace ProxyBundleSettings
{
    class Program
    {
        static int Main(string[] args)
        {
            Proxy.Log.LogManager.InitializeFileLogger("ProxyBundleSettings");
            Logo();
            // Starts as failure and becomes 0 only after Run returns normally.
            int retcode = 1;

            BundleSettingsMode Mode = BundleSettingsMode.InstallOrUpgrade;
            string BundleContext = "";

            try
            {
                ParseCommandLine(args, out Mode, out BundleContext);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine();

                Console.ForegroundColor = ConsoleColor.Red;

                Console.WriteLine("Error in command line: ");
                Console.WriteLine();
                Console.WriteLine("\t{0}", e.Message);
                Console.ResetColor();
                Proxy.Log.LogManager.PrxLog.WriteError("ProxyBundleSettings fatal error: ArgumentException");
                Proxy.Log.LogManager.PrxLog.WriteException(e);
                Console.WriteLine();
                Usage();

                return 1;
            }
            catch (Exception e)
            {
                Console.WriteLine();
                Console.ForegroundColor = ConsoleColor.Red;

                Console.WriteLine("Error in command line:");
                Console.WriteLine();
                Console.WriteLine("\t{0}", e.Message);
                Console.WriteLine();
                Console.WriteLine("Check log file for details.");
                Console.ResetColor();
                Console.WriteLine();
                Proxy.Log.LogManager.PrxLog.WriteError("ProxyBundleSettings fatal error: Exception");
                Proxy.Log.LogManager.PrxLog.WriteException(e);
                Console.WriteLine();
                return 1;
            }
            try
            {
                // Write leaves the line open, so the error output that follows starts with blank
                // WriteLine calls.
                Console.Write("Performing {0}", Mode);
                BundleSettings settings = new BundleSettings(Mode, BundleContext);
                settings.Run();
                retcode = 0;
            }
            catch (Exception e)
            {
                Console.WriteLine();
                Console.WriteLine();
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Error during execution: ");
                Console.WriteLine();
                Console.WriteLine("\t{0}", e.Message);

                // Prints every nested inner exception message, outermost first, after the
                // top-level message.
                var exc = e.InnerException;
                while (exc != null)
                {
                    Console.WriteLine();
                    Console.WriteLine("{0}", exc.Message);
                    exc = exc.InnerException;
                }
                Console.WriteLine();
                Console.WriteLine("Check the log file for further details.");
                Console.ResetColor();
                Console.WriteLine();
                Proxy.Log.LogManager.PrxLog.WriteException(e);
                Console.WriteLine();
                retcode = 1;
            }
            return retcode;
        }

        /// <summary>
        /// Matches the first argument exactly and case-sensitively; "Remove" is rejected as an
        /// unknown command. Only installorupgrade and preflight need a second argument, and any
        /// arguments after the ones used are ignored. For example, "remove" gives Remove with an
        /// empty context, while "preflight" alone throws "Missing bundlecontext parameter".
        /// </summary>
        static void ParseCommandLine(string[] Args, out BundleSettingsMode InstallMode, out string BundleContext)
        {
            // The out parameters must be assigned before any throw, so both are given defaults
            // first.
            InstallMode = BundleSettingsMode.InstallOrUpgrade;
            BundleContext = "";

            if (Args.Length < 1)
            {
                throw new ArgumentException("Not enough arguments");
            }

            int argIndex = 0;

            if (Args[argIndex] == "installorupgrade")
            {
                InstallMode = BundleSettingsMode.InstallOrUpgrade;
            }
            else if (Args[argIndex] == "remove")
            {
                InstallMode = BundleSettingsMode.Remove;
            }
            else if (Args[argIndex] == "preflight")
            {
                InstallMode = BundleSettingsMode.Preflight;
            }
            else if (Args[argIndex] == "removepreflight")
            {
                InstallMode = BundleSettingsMode.RemovePreflight;
            }
            else
            {
                throw new ArgumentException("Unknown command '" + Args[0] + "'");
            }

            if (InstallMode == BundleSettingsMode.InstallOrUpgrade || InstallMode == BundleSettingsMode.Preflight)
            {
                if (Args.Length >= 2)
                {
                    BundleContext = Args[1];
                }
                else
                {
                    throw new ArgumentException("Missing bundlecontext parameter");
                }
            }
        }

        static void Logo()
        {
            string Copyright = "";

            object[] CopyrightAttributeObjects = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);

            if (CopyrightAttributeObjects != null && CopyrightAttributeObjects.Length > 0)
            {
                Copyright = ((System.Reflection.AssemblyCopyrightAttribute)CopyrightAttributeObjects[0]).Copyright;
            }

            Version AssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string VersionString = string.Format("{0}.{1}.{2}", AssemblyVersion.Major, AssemblyVersion.Minor, AssemblyVersion.Revision);

            Console.WriteLine("{0} Version: {1}", Copyright, VersionString);

            Console.WriteLine();
        }

        /// <summary>
        /// Printed only after an ArgumentException from parsing.
        /// </summary>
        static void Usage()
        {
            Console.WriteLine("Usage:");
            Console.WriteLine("");
            Console.WriteLine("ProxyBundleSettings <installorupgrade|remove> bundlecontext");
            Console.WriteLine("");
        }
    }
}
