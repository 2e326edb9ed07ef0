/*
 * Holds the run settings for the consistency tool and builds them from command-line arguments.
 * ParseCommandLineArguments walks the arguments once: it collects database servers, picks at most
 * one execution mode and sets the verbose flag. It prints a message and returns null when two mode
 * flags appear or when auto-preserve lacks its two values. Unrecognized arguments are ignored.
 */
using System;
using System.Collections.Generic;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency
{
    public class Configuration
    {
        public enum ExecutionMode
        {
            Analyze,
            Interactive,
            AutoDelete,
            AutoPreserve
        }

        /// <summary>
        /// Stays Analyze when no mode flag is given.
        /// </summary>
        public Configuration.ExecutionMode Mode { get; set; } = ExecutionMode.Analyze;

        /// <summary>
        /// Defaults to one server named "."; any --db argument replaces this whole list rather than
        /// adding to it.
        /// </summary>
        public List<ServerInfo> DatabaseServers { get; set; } = new List<ServerInfo>() { new ServerInfo(".") };

        /// <summary>
        /// Both stay null unless --auto-preserve supplied them.
        /// </summary>
        public string UserLoginForAutoPreserve { get; set; } = null;
        public string DepartmentForAutoPreserve { get; set; } = null;
        public bool Verbose { get; set; } = false;

        public static Configuration ParseCommandLineArguments(string[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            Configuration configuration = new Configuration();
            var operationSet = false;
            List<ServerInfo> databaseServers = new List<ServerInfo>();
            // Option branches advance i themselves, so the values consumed by --db and
            // --auto-preserve are not examined again as flags.
            for (int i = 0; i < args.Length; i++)
            {
                // A trailing --db with no value fails this test, matches no other branch and is
                // silently dropped.
                if (args[i] == "--db" && i + 1 < args.Length)
                {
                    databaseServers.Add(new ServerInfo(args[++i]));
                    continue;
                }
                if (args[i] == "--analyze")
                {
                    // Giving the same mode flag twice also counts as a conflict, since
                    // operationSet is already true.
                    if (operationSet)
                    {
                        Console.WriteLine($"Wrong argument: --analyze, --interactive, --auto-delete, and --auto-preserve are mutual exclusive.");
                        return null;
                    }
                    configuration.Mode = ExecutionMode.Analyze;
                    operationSet = true;
                    continue;
                }
                if (args[i] == "--interactive")
                {
                    if (operationSet)
                    {
                        Console.WriteLine($"Wrong argument: --analyze, --interactive, --auto-delete, and --auto-preserve are mutual exclusive.");
                        return null;
                    }
                    configuration.Mode = ExecutionMode.Interactive;
                    operationSet = true;
                    continue;
                }
                if (args[i] == "--auto-delete")
                {
                    if (operationSet)
                    {
                        Console.WriteLine($"Wrong argument: --analyze, --interactive, --auto-delete, and --auto-preserve are mutual exclusive.");
                        return null;
                    }
                    configuration.Mode = ExecutionMode.AutoDelete;
                    operationSet = true;
                    continue;
                }
                if (args[i] == "--auto-preserve")
                {
                    if (operationSet)
                    {
                        Console.WriteLine($"Wrong argument: --analyze, --interactive, --auto-delete, and --auto-preserve are mutual exclusive.");
                        return null;
                    }
                    // Two values must follow the flag: with args ["--auto-preserve", "x"], i is 0
                    // and Length is 2, so 2 <= 2 rejects it. The next two arguments are taken as
                    // they are, even if they look like flags.
                    if (args.Length <= i + 2)
                    {
                        Console.WriteLine($"Missing user login and department for auto preserve mode.");
                        return null;
                    }
                    configuration.Mode = ExecutionMode.AutoPreserve;
                    configuration.UserLoginForAutoPreserve = args[++i];
                    configuration.DepartmentForAutoPreserve = args[++i];
                    operationSet = true;
                    continue;
                }
                if (args[i] == "--verbose")
                {
                    configuration.Verbose = true;
                    continue;
                }
            }
            // Servers are gathered in a separate list so that the default "." entry survives when
            // no --db is given.
            if (databaseServers.Count > 0)
            {
                configuration.DatabaseServers = databaseServers;
            }
            return configuration;
        }

    }
}
