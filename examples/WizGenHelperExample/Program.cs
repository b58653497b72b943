using System;
using WizGenHelper;

namespace WizGenHelperExample
{
    /// <summary>
    /// The WizGenHelper library in one run: the command line through CommandLineParser, a setting
    /// through ConfigUtil, a log line through WLog.
    ///   WizGenHelperExample -config settings.xml [-set Key some value] [-get Key] [-log some text]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            CommandLineParser cmd = new CommandLineParser(args);
            if (!cmd.KeyExists("-config"))
            {
                Console.WriteLine("WizGenHelperExample -config settings.xml [-set Key some value] [-get Key] [-log some text]");
                return 1;
            }

            ConfigUtil cfg = new ConfigUtil(cmd.GetValueForKey("-config"));
            if (cmd.KeyExists("-set"))
            {
                string[] keyAndValue = cmd.GetValueForKey("-set").Split(new char[] { ' ' }, 2);
                cfg.CfgSetString(keyAndValue[0], keyAndValue.Length > 1 ? keyAndValue[1] : "");
            }
            if (cmd.KeyExists("-get"))
                Console.WriteLine(cmd.GetValueForKey("-get") + " = " + cfg.CfgGetString(cmd.GetValueForKey("-get"), "(not set)"));

            if (cmd.KeyExists("-log"))
            {
                WLog.setLogFilePrefix("WizGenHelperExample");
                WLog.WriteToConsole = true;
                WLog.LogInfoMessage("Example", "Main", cmd.GetValueForKey("-log"));
            }
            return 0;
        }
    }
}
