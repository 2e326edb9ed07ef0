/*
 * Checks PACS meeting and label (tag) databases for inconsistencies, then reports them or resolves
 * them. Main reads the configuration, builds a fixed list of single-site checks and cross-site
 * checks, and hands them to one of four modes. Analyze only prints findings. Interactive,
 * auto-delete and auto-preserve all repeat the same cycle: load data, run every check, execute a
 * chosen solution, then reload, because executed solutions change the database. Each check's
 * result is carried as a tuple of check name, elapsed time and found inconsistencies. The
 * cross-site pass only runs when more than one database server is configured.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using ElvaLor.PACS.Tools.FixUp.Commons;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Database;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.FixUp.Consistency
{
    /// <summary>
    /// Console entry point; all state lives in locals and parameters, so the mode methods share
    /// nothing except the check lists and configuration passed to them.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Prints the command-line help; Main calls it only when --help is present.
        /// </summary>
        private static void PrintUsage()
        {
            Console.WriteLine("Usage: consistency-check [options]");
            Console.WriteLine("--db <db>\t\t\t\tDatabase Server to check. Default: .");
            Console.WriteLine("--db <db>\t\t\t\tUse multiple times to connect to multiple databases.");
            Console.WriteLine("--analyze\t\t\t\t[Default] Only analyze but not alter any data.");
            Console.WriteLine("--interactive\t\t\t\tTool asks for each inconsistency how to resolve it.");
            Console.WriteLine("--auto-preserve <login> <department>\tPreserve inconsistent data whenever possible.");
            Console.WriteLine("\t\t\t\t\tOrphaned data is assigned to the user with the login <login> and <department>");
            Console.WriteLine("\t\t\t\t\tDuplicated data is merged");
            Console.WriteLine("--auto-delete\t\t\t\tDelete inconsistent data whenever possible.");
            Console.WriteLine("--help\t\t\t\t\tPrint this message.");
            Console.WriteLine("--verbose\t\t\t\tPrint more information.");
        }

        /// <summary>
        /// Dispatches to a mode after parsing arguments; a mode value outside the four handled
        /// cases falls through the switch and the program ends without doing anything.
        /// </summary>
        private static void Main(string[] args)
        {
            // --help is tested on the raw arguments before parsing, so it wins over every other
            // option.
            if (args.Contains("--help"))
            {
                PrintUsage();

                // Waits for input so the help text stays visible before the process exits.
                Console.Read();
                return;
            }

            // A null result ends the program at once, before any check is built or any database is
            // touched.
            var configuration = Configuration.ParseCommandLineArguments(args);

            if (configuration == null)
            {
                return;
            }

            // The order of this list matters in the automatic modes: they solve the first check
            // that has solvable results, then reload. For example, orphaned tags are handled
            // before tag assignments whose tag does not exist, so later checks see data the
            // earlier fixes have already changed.
            var singleSiteChecks = new List<ISingleSiteCheckable>
            {
                new CheckForOrphanedTag(configuration),
                new CheckForDuplicateTagsByGUID(configuration),
                new CheckForDuplicateTagsByNameAndOwner(configuration),
                new CheckForTagWithDeletedMeeting(configuration),
                new CheckForOrphanedMeeting(configuration),
                new CheckForDuplicateMeetingsByGuid(configuration),
                new CheckForDuplicateMeetingsByAttributes(configuration),
                new CheckForTagAssignmentWhereStudyDoesNotExist(),
                new CheckForTagAssignmentWhereTagDoesNotExist(),
                new CheckForTagAssignmentWhereCreatorDoesNotExist(configuration),
                new CheckForDuplicateTagAssignment(),
                new CheckForTagOfflineWhereTagDoesNotExist(),
                new CheckForTagOfflineWhereCreatorDoesNotExist(configuration),
                new CheckForDuplicateTagOffline(),
                new CheckForUserShareWhereUserDoesNotExist(configuration),
                new CheckForUserShareWhereDepartmentDoesNotExist(configuration),
                new CheckForUserShareWhereTagDoesNotExist(),
                new CheckForUserShareWhereMeetingDoesNotExist()
            };

            // Cross-site checks receive the data of all servers together; only one such check
            // exists.
            var crossSiteChecks = new List<ICrossSiteCheckable>
            {
                new CrossCheckForInconsistentTagGuid(),
            };

            switch (configuration.Mode)
            {
                case Configuration.ExecutionMode.Analyze:
                    Analyze(configuration.DatabaseServers, singleSiteChecks, crossSiteChecks, configuration);
                    break;
                case Configuration.ExecutionMode.Interactive:
                    Interactive(configuration.DatabaseServers, singleSiteChecks, crossSiteChecks, configuration);
                    break;
                case Configuration.ExecutionMode.AutoDelete:
                    AutoDelete(configuration.DatabaseServers, singleSiteChecks, crossSiteChecks, configuration);
                    break;
                // Auto-preserve is handled inline because each server is first validated against
                // the login and department given on the command line.
                case Configuration.ExecutionMode.AutoPreserve:
                {
                    // Each server is checked and preserved separately; a server that fails
                    // validation is skipped, and the loop moves on to the next one.
                    foreach (var serverInfo in configuration.DatabaseServers)
                    {
                        Console.WriteLine($"Performing auto preserve on: {serverInfo.Server}");

                        // This connection is used only to read users and departments for
                        // validation; AutoPreserve opens its own connection.
                        using var connection = ReadHelper.ConnectDB(serverInfo);
                        var users = ReadHelper.ReadUser(connection);
                        var departments = ReadHelper.ReadDepartments(connection);

                        // Case-insensitive match of the configured login against every user; users
                        // with a null login never match. Count > 0 means at least one user
                        // matched.
                        var validUserName = users.Where(user => user.Login != null &&
                                                                user.Login.Equals(configuration.UserLoginForAutoPreserve,
                                                                    StringComparison.InvariantCultureIgnoreCase)).ToList().Count > 0;


                        // Same case-insensitive test for the department name; null department
                        // names are ignored.
                        var validDepartmentName = departments.Where(department => department.Department != null &&
                                                                                  department.Department.Equals(
                                                                                      configuration.DepartmentForAutoPreserve,
                                                                                      StringComparison.InvariantCultureIgnoreCase)).ToList().Count > 0;

                        // The user is checked before the department, so when both are unknown only
                        // the user message is printed.
                        if (!validUserName)
                        {
                            Console.WriteLine("UNKNOWN user name! Please pass a correct user name.");
                            continue;
                        }

                        if (!validDepartmentName)
                        {
                            Console.WriteLine(
                                "UNKNOWN department name! Please pass a correct department name.");
                            continue;
                        }

                        // Runs the single-site preserve loop for this server only.
                        AutoPreserve(serverInfo, singleSiteChecks, configuration);
                    }


                    // The cross-site pass runs whenever several servers are configured, even if
                    // validation skipped some of them.
                    if (configuration.DatabaseServers.Count > 1)
                    {
                        Console.WriteLine("Performing cross site checks in auto preserver mode.");

                        // Declared outside the loop so that, after the final pass, it still holds
                        // the inconsistencies that no solution could resolve.
                        List<IResolvable> inconsistencies;
                        var connections = new List<SqlConnection>();

                        while (true)
                        {
                            // The loaded rows carry their connection, so the previous pass's
                            // connections are closed only now that its solution has run.
                            connections.ForEach(connection => connection.Dispose());
                            // One connection per server in configuration order, so connections[i]
                            // belongs to DatabaseServers[i] when the data is loaded.
                            connections = configuration.DatabaseServers.Select(ReadHelper.ConnectDB).ToList();
                            var meetingsAndLabelData =
                                configuration.DatabaseServers.Select((serverInfo, i) =>
                                    MeetingsAndLabelData.LoadFrom(connections[i], serverInfo.Server))
                                    .ToList();

                            // Every cross-site check runs against the full list of per-server
                            // data, and each run is timed.
                            var checkResults = crossSiteChecks.Select(check =>
                            {
                                var stopwatch = new Stopwatch();
                                stopwatch.Start();

                                var results = check.PerformCheck(meetingsAndLabelData);

                                stopwatch.Stop();

                                return (check.Name, stopwatch.Elapsed, results);
                            }).ToList();

                            // Item3 holds each check's inconsistencies; they are flattened into
                            // one list regardless of which check found them.
                            inconsistencies = checkResults.SelectMany(r => r.Item3).ToList();

                            if (configuration.Verbose)
                            {
                                checkResults.ForEach(r =>
                                {
                                    Console.WriteLine($"Execution time for {r.Item1}: {r.Item2}");
                                });
                            }

                            // Keeps only inconsistencies that offer at least one AutoPreserve
                            // solution.
                            var solveableList = inconsistencies.Where(inconsistency =>
                            {
                                var solutions = inconsistency.Solutions;
                                return solutions.Where(solution => solution.Type == ExecutableType.AutoPreserve).Any();
                            }).ToList();

                            // For example, 3 found with 1 preservable prints "1 of 3
                            // inconsistencies are solveable in this mode.".
                            Console.WriteLine(
                                $"{solveableList.Count()} of {inconsistencies.Count} inconsistencies are solveable in this mode.");

                            if (solveableList.Count() > 0)
                            {
                                // Only one cross-site inconsistency is solved per pass; the loop
                                // then reconnects and reloads, since one fix can change or remove
                                // others.
                                var inconsistencyToSolve = solveableList.First();
                                Console.WriteLine($"--> {inconsistencyToSolve}");

                                // When several AutoPreserve solutions exist, the first one in the
                                // list is executed.
                                inconsistencyToSolve.Solutions
                                    .Where(solution => solution.Type == ExecutableType.AutoPreserve).First().Execute();
                            }
                            else
                            {
                                // Leaves the loop once no preservable inconsistency remains; any
                                // left over need a different mode.
                                break;
                            }
                        }
                        // Closes the connections of the last pass, whose data was only inspected.
                        connections.ForEach(connection => connection.Dispose());

                        // Reflects the last pass: every inconsistency still found when no preserve
                        // solution was left.
                        if (inconsistencies.Count > 0)
                        {
                            Console.WriteLine("There are still some inconsistencies left in the database.");
                            Console.WriteLine("Start tool with --interactive or --auto-delete to solve them.");
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Repeats load–check–solve on one server until no inconsistency offers an AutoPreserve
        /// solution. Each pass solves one whole batch, that is, the preservable results of the
        /// first check that has any.
        /// </summary>
        private static void AutoPreserve(
            ServerInfo serverInfo,
            List<ISingleSiteCheckable> checks,
            Configuration configuration)
        {
            Console.WriteLine("Starting in auto preserve mode.");

            // One connection serves every pass; the data is reloaded through it after each batch
            // is solved.
            using (var connection = ReadHelper.ConnectDB(serverInfo))
            {
                // Kept outside the loop so the summary after it reflects the final pass.
                int numberOfInconsistencies;

                while (true) // Perform checks in a loop to "catch" inconsistencies deeper in the relation tree
                {
                    // Fresh data on each pass, because the previous batch's solutions changed the
                    // database.
                    var data = MeetingsAndLabelData.LoadFrom(connection, serverInfo.Server);

                    var checkResults = checks.Select(check =>
                            {
                                var stopwatch = new Stopwatch();
                                stopwatch.Start();

                                var results = check.PerformCheck(data);

                                stopwatch.Stop();

                                return (check.Name, stopwatch.Elapsed, results);
                            })
                            .Where(batch => batch.results.Count > 0)
                            .ToList();

                    // Timings are printed only for checks that found something, because of the
                    // filter above.
                    if (configuration.Verbose)
                    {
                        checkResults.ForEach(r =>
                        {
                            Console.WriteLine($"Execution time for {r.Item1}: {r.Item2}");
                        });
                    }

                    // Per check, keeps only the inconsistencies with an AutoPreserve solution and
                    // drops checks left with none; each entry pairs the check name with that
                    // filtered list.
                    var inconsistencies = checkResults.Select(batch => (batch.Item1,
                            batch.Item3.Where(inconsistency =>
                                inconsistency.Solutions.Where(solution => solution.Type == ExecutableType.AutoPreserve).Any())
                            .ToList())).Where(batch => batch.Item2.Count > 0)
                        .ToList();

                    // Counts every inconsistency found, solvable or not. For example, 3 orphaned
                    // tags with preserve solutions plus 2 items with only delete solutions give 5
                    // here and 3 solvable below.
                    numberOfInconsistencies = checkResults.Aggregate(0, (counter, batch) => counter + batch.Item3.Count);
                    var solveable = inconsistencies.Aggregate(0, (counter, batch) => counter + batch.Item2.Count);

                    Console.WriteLine($"{solveable} of {numberOfInconsistencies} inconsistencies are solveable in this mode.");

                    // When nothing is solvable the loop ends even if inconsistencies remain,
                    // because another pass would find the same unsolvable set.
                    if (solveable > 0)
                    {
                        // The first batch follows the order of the check list; all of its
                        // inconsistencies are solved before the data is reloaded.
                        var solveableBatch = inconsistencies.First();
                        Console.WriteLine($"Solving Batch: {solveableBatch.Item1}");

                        // Each inconsistency executes exactly one AutoPreserve solution; merge
                        // solutions are sorted first, and because OrderBy keeps ties in their
                        // original order, the other solutions stay in list order behind them.
                        solveableBatch.Item2.ForEach(inconsistency =>
                        {
                            Console.WriteLine($"--> {inconsistency}");

                            // Duplicates are merged: a merge comes before the other Preserve solutions.
                            inconsistency.Solutions.Where(solution => solution.Type == ExecutableType.AutoPreserve)
                                .OrderBy(solution => solution is MergeTags || solution is MergeMeetings ? 0 : 1).First().Execute();
                        });
                    }
                    else
                    {
                        break;
                    }
                }

                // Non-zero only when the last pass still found inconsistencies that had no
                // preserve solution.
                if (numberOfInconsistencies > 0)
                {
                    Console.WriteLine("There are still some inconsistencies left in the database.");
                    Console.WriteLine("Start tool with --interactive or --auto-delete to solve them.");
                }
            }
        }

        /// <summary>
        /// Same cycle as auto-preserve, but it picks AutoDelete solutions and needs no user or
        /// department validation. Each server is processed in turn, then a cross-site pass runs
        /// when there are several servers.
        /// </summary>
        private static void AutoDelete(
            List<ServerInfo> serverInfos,
            List<ISingleSiteCheckable> singleSiteChecks,
            List<ICrossSiteCheckable> crossSiteChecks,
            Configuration configuration)
        {
            Console.WriteLine("Starting in auto delete mode.");

            foreach (var serverInfo in serverInfos)
            {
                Console.WriteLine("Auto deleting on: " + serverInfo.Server);

                // The connection stays open across all passes on this server and is disposed once
                // the loop ends.
                using (var connection = ReadHelper.ConnectDB(serverInfo))
                {
                    int numberOfInconsistencies;

                    // Each pass reloads the data and solves the first check's deletable batch. The
                    // example of 5 found with 3 solvable would delete those 3, then report 0 of 2
                    // and stop.
                    while (true) // Perform checks in a loop to "catch" inconsistencies deeper in the relation tree
                    {
                        var data = MeetingsAndLabelData.LoadFrom(connection, serverInfo.Server);

                        var checkResults = singleSiteChecks.Select(check =>
                            {
                                var stopwatch = new Stopwatch();
                                stopwatch.Start();

                                var results = check.PerformCheck(data);

                                stopwatch.Stop();

                                return (check.Name, stopwatch.Elapsed, results);
                            })
                            .Where(batch => batch.results.Count > 0)
                            .ToList();

                        if (configuration.Verbose)
                        {
                            checkResults.ForEach(r =>
                            {
                                Console.WriteLine($"Execution time for {r.Item1}: {r.Item2}");
                            });
                        }

                        // Pairs each check name with its inconsistencies that offer AutoDelete,
                        // and discards checks with none.
                        var inconsistencies = checkResults.Select(batch => (batch.Item1,
                                batch.Item3.Where(inconsistency =>
                                    inconsistency.Solutions.Where(solution => solution.Type == ExecutableType.AutoDelete).Any())
                                .ToList())).Where(batch => batch.Item2.Count > 0)
                            .ToList();

                        // Counts all findings of this pass, including those with no delete
                        // solution.
                        numberOfInconsistencies =
                            checkResults.Aggregate(0, (counter, batch) => counter + batch.Item3.Count);
                        var solveable = inconsistencies.Aggregate(0, (counter, batch) => counter + batch.Item2.Count);

                        Console.WriteLine($"{solveable} of {numberOfInconsistencies} inconsistencies are solveable in this mode.");

                        if (solveable > 0)
                        {
                            // The batch comes from the first check in list order; every
                            // inconsistency in it is deleted before the next reload.
                            var solveableBatch = inconsistencies.First();

                            Console.WriteLine($"Solving Batch: {solveableBatch.Item1}");

                            solveableBatch.Item2.ForEach(inconsistency =>
                            {
                                Console.WriteLine($"--> {inconsistency}");

                                // The first AutoDelete solution is used when several are offered.
                                inconsistency.Solutions.Where(solution => solution.Type == ExecutableType.AutoDelete).First().Execute();
                            });
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Left over here means none of the remaining findings had a delete solution.
                    if (numberOfInconsistencies > 0)
                    {
                        Console.WriteLine("There are still some inconsistencies left in the database.");
                        Console.WriteLine("Start tool with --interactive to solve them.");
                    }
                }
            }

            // Cross-site deletion follows the same one-at-a-time pattern as the preserve
            // cross-site pass in Main.
            if (serverInfos.Count > 1)
            {
                Console.WriteLine("Performing cross site checks in auto delete mode.");

                // Outlives the loop so the final message can report what the last pass found.
                List<IResolvable> inconsistencies;
                var connections = new List<SqlConnection>();

                while (true)
                {
                    // The previous pass's connections are closed once its deletion has run.
                    connections.ForEach(connection => connection.Dispose());
                    // Connections are matched to servers by index when the data is loaded.
                    connections = serverInfos.Select(ReadHelper.ConnectDB).ToList();
                    var meetingsAndLabelData =
                        serverInfos.Select((serverInfo, i) =>
                                MeetingsAndLabelData.LoadFrom(connections[i], serverInfo.Server))
                            .ToList();

                    var checkResults = crossSiteChecks.Select(check =>
                    {
                        var stopwatch = new Stopwatch();
                        stopwatch.Start();

                        var results = check.PerformCheck(meetingsAndLabelData);

                        stopwatch.Stop();

                        return (check.Name, stopwatch.Elapsed, results);
                    }).ToList();

                    if (configuration.Verbose)
                    {
                        checkResults.ForEach(r => { Console.WriteLine($"Execution time for {r.Item1}: {r.Item2}"); });
                    }

                    // Flattens the findings of all cross-site checks into one list.
                    inconsistencies = checkResults.SelectMany(r => r.Item3).ToList();

                    // Keeps inconsistencies that offer at least one AutoDelete solution.
                    var solveableList = inconsistencies.Where(inconsistency =>
                    {
                        var solutions = inconsistency.Solutions;
                        return solutions.Where(solution => solution.Type == ExecutableType.AutoDelete).Any();
                    }).ToList();

                    Console.WriteLine($"{solveableList.Count()} of {inconsistencies.Count} inconsistencies are solveable in this mode.");

                    if (solveableList.Count() > 0)
                    {
                        // One inconsistency per pass; the next pass reconnects and reloads before
                        // choosing again.
                        var inconsistencyToSolve = solveableList.First();
                        Console.WriteLine($"--> {inconsistencyToSolve}");

                        inconsistencyToSolve.Solutions
                            .Where(solution => solution.Type == ExecutableType.AutoDelete).First().Execute();
                    }
                    else
                    {
                        // Stops when no deletable cross-site inconsistency is left.
                        break;
                    }
                }
                // Disposes the last pass's connections after the loop exits.
                connections.ForEach(connection => connection.Dispose());

                if (inconsistencies.Count > 0)
                {
                    Console.WriteLine("There are still some inconsistencies left in the database.");
                    Console.WriteLine("Start tool with --interactive to solve them.");
                }
            }
        }

        /// <summary>
        /// Presents each inconsistency with numbered solutions and runs the one the user picks.
        /// Choosing a solution ends the current pass so the data is reloaded before the next
        /// prompt; skipping moves on to the next inconsistency from the same load.
        /// </summary>
        private static void Interactive(
            List<ServerInfo> databaseServers,
            List<ISingleSiteCheckable> singleSiteChecks,
            List<ICrossSiteCheckable> crossSiteChecks,
            Configuration configuration)
        {
            Console.WriteLine("Starting in interactive mode");

            // Shared by every server's loop and by the cross-site loop, and never reset. After a
            // cancel, each later do-while makes at most one pass, because the condition is tested
            // after the body.
            var stop = false;

            foreach (var serverInfo in databaseServers)
            {
                using (var connection = ReadHelper.ConnectDB(serverInfo))
                {
                    Console.WriteLine("Solving problems interactively on: " + serverInfo.Server);

                    // Leaves the loop on an empty result or a cancel. If every entry is skipped,
                    // the pass ends and the reloaded data is presented again.
                    do
                    {
                        // Reloaded on each pass because the last executed solution may have
                        // changed the database.
                        var data = MeetingsAndLabelData.LoadFrom(connection, serverInfo.Server);

                        var checkResults = singleSiteChecks.Select(check =>
                        {
                            var stopwatch = new Stopwatch();
                            stopwatch.Start();

                            var results = check.PerformCheck(data);

                            stopwatch.Stop();

                            return (check.Name, stopwatch.Elapsed, results);
                        }).ToList();

                        if (configuration.Verbose)
                        {
                            checkResults.ForEach(r =>
                            {
                                Console.WriteLine($"Execution time for {r.Item1}: {r.Item2}");
                            });
                        }

                        // All checks' findings in check-list order, which is the order they are
                        // offered to the user.
                        var inconsistencies = checkResults.SelectMany(
                            r => r.Item3).ToList();

                        Console.WriteLine($"Found {inconsistencies.Count} inconsistencies to solve.");

                        // An empty result leaves this server's loop without asking anything.
                        if (inconsistencies.Count == 0)
                        {
                            break;
                        }

                        foreach (var inconsistency in inconsistencies)
                        {
                            Console.WriteLine("------------------------------------------------------------------------------------------");
                            Console.WriteLine("Next one to solve is:");
                            Console.WriteLine($"--> {inconsistency}");
                            var solutions = inconsistency.Solutions;
                            Console.WriteLine("Possible Solutions are:");
                            // Solutions are shown 1-based: [1] maps to solutions[0].
                            for (int j = 0; j < solutions.Count; j++)
                            {
                                Console.WriteLine($"[{j + 1}]: {solutions[j]}");
                            }

                            Console.WriteLine("[s]: Skip");
                            Console.WriteLine("[c]: Cancel");

                            Console.Write("Choice: ");

                            // Input is upper-cased, so both "c" and "C" cancel; "s" is not matched
                            // explicitly and is handled as a skip in the final branch.
                            var key = Console.ReadLine().ToUpperInvariant();

                            var number = 0;


                            // Cancelling breaks out of the inconsistency list, and stop then ends
                            // the surrounding do-while.
                            if (key == "C")
                            {
                                Console.WriteLine("Cancelling...");
                                stop = true;
                                break;
                            }
                            else if (int.TryParse(key, out number) && number > 0 && number <= solutions.Count)
                            {
                                solutions[number - 1].Execute();
                                // Leaves the foreach right after one solution runs, so the
                                // following inconsistencies are re-checked against reloaded data.
                                break;
                            }
                            else
                            {
                                // Any unrecognised input, including "s" or an empty line, skips to
                                // the next inconsistency.
                                Console.WriteLine("Skipping...");
                            }
                        }
                    } while (!stop);
                }
            }

            // The cross-site phase runs only with several servers; it reuses the stop flag from
            // the per-server loops.
            if (databaseServers.Count > 1)
            {
                Console.WriteLine(
                    "------------------------------------------------------------------------------------------");
                Console.WriteLine("Now doing cross site checks");
                Console.WriteLine(
                    "------------------------------------------------------------------------------------------");

                // Starts empty so that the first Dispose pass has nothing to close.
                var connections = new List<SqlConnection>();
                do
                {
                    // The previous pass's connections are closed once its chosen solution has run.
                    connections.ForEach(connection => connection.Dispose());
                    // A fresh connection per server each pass; the loaded data keeps its
                    // connection for solutions run later in the pass.
                    connections = databaseServers.Select(ReadHelper.ConnectDB).ToList();
                    var meetingsAndLabelData =
                        databaseServers.Select((serverInfo, i) =>
                                MeetingsAndLabelData.LoadFrom(connections[i], serverInfo.Server))
                            .ToList();

                    var checkResults = crossSiteChecks.Select(check =>
                    {
                        var stopwatch = new Stopwatch();
                        stopwatch.Start();

                        var results = check.PerformCheck(meetingsAndLabelData);

                        stopwatch.Stop();

                        return (check.Name, stopwatch.Elapsed, results);
                    }).ToList();

                    if (configuration.Verbose)
                    {
                        checkResults.ForEach(r => { Console.WriteLine($"Execution time for {r.Item1}: {r.Item2}"); });
                    }

                    // Combined findings of all cross-site checks for this pass.
                    var inconsistencies = checkResults.SelectMany(r => r.Item3).ToList();

                    Console.WriteLine($"Found {inconsistencies.Count} inconsistencies to solve.");

                    // Leaves the cross-site loop when no inconsistency remains.
                    if (inconsistencies.Count == 0)
                    {
                        break;
                    }

                    foreach (var inconsistency in inconsistencies)
                    {
                        Console.WriteLine(
                            "------------------------------------------------------------------------------------------");
                        Console.WriteLine("Next one to solve is:");
                        Console.WriteLine($"--> {inconsistency}");
                        var solutions = inconsistency.Solutions;
                        Console.WriteLine("Possible Solutions are:");
                        for (int j = 0; j < solutions.Count; j++)
                        {
                            Console.WriteLine($"[{j + 1}]: {solutions[j]}");
                        }

                        Console.WriteLine("[s]: Skip");
                        Console.WriteLine("[c]: Cancel");

                        Console.Write("Choice: ");

                        // Parsed the same way as in the per-server loop: C cancels, a number in
                        // range runs that solution, anything else skips.
                        var key = Console.ReadLine().ToUpperInvariant();

                        var number = 0;


                        if (key == "C")
                        {
                            Console.WriteLine("Cancelling...");
                            stop = true;
                            break;
                        }
                        else if (int.TryParse(key, out number) && number > 0 && number <= solutions.Count)
                        {
                            solutions[number - 1].Execute();
                            // A chosen solution ends the pass so the next one reconnects and
                            // reloads.
                            break;
                        }
                        else
                        {
                            Console.WriteLine("Skipping...");
                        }
                    }
                } while (!stop);
                // Closes the connections left from the final pass.
                connections.ForEach(connection => connection.Dispose());
            }
        }

        /// <summary>
        /// Loads, checks and prints findings for each server, then for all servers together,
        /// without executing any solution. needsAttention records whether any check found anything,
        /// so the resolution options are printed only then.
        /// </summary>
        private static void Analyze(
            List<ServerInfo> databaseServers,
            List<ISingleSiteCheckable> singleSiteChecks,
            List<ICrossSiteCheckable> crossSiteChecks,
            Configuration configuration)
        {
            Console.WriteLine("Starting in analyze mode.");

            // Set once any single-site or cross-site check finds something; |= keeps it true
            // across servers.
            var needsAttention = false;

            // Perform checks on each server
            foreach (var serverInfo in databaseServers)
            {
                Console.WriteLine("Analyzing data on: " + serverInfo.Server);

                // The connection is released after this server's checks, because analyze mode only
                // prints and never runs a solution.
                using (var connection = ReadHelper.ConnectDB(serverInfo))
                {
                    var data = MeetingsAndLabelData.LoadFrom(connection, serverInfo.Server);
                    Console.WriteLine("Done");
                    Console.Write("Performing Checks... ");

                    var checkResults = singleSiteChecks.Select(check =>
                    {
                        var stopwatch = new Stopwatch();
                        stopwatch.Start();

                        var results = check.PerformCheck(data);

                        stopwatch.Stop();

                        return (check.Name, stopwatch.Elapsed, results);
                    }).ToList();

                    // All findings from every check for this server, in check-list order.
                    var inconsistencies = checkResults.SelectMany(
                        r => r.Item3).ToList();

                    if (configuration.Verbose)
                    {
                        checkResults.ForEach(r =>
                        {
                            Console.WriteLine($"Execution time for {r.Item1}: {r.Item2}");
                        });
                    }

                    Console.WriteLine("Done");

                    Console.WriteLine($"\n\nFound {inconsistencies.Count} inconsistencies: ");

                    inconsistencies.ForEach((inconsistency) =>
                    {
                        Console.WriteLine($"--> {inconsistency}");
                    });
                    
                    // For example, 0 findings on one server and 2 on another leaves needsAttention
                    // true.
                    needsAttention |= inconsistencies.Count > 0;
                }
            }

            // The cross-site comparison needs at least two servers' data.
            if (databaseServers.Count > 1)
            {
                // Perform cross site checks
                Console.Write("Reading Data for Cross site Checks... ");
                // Each server's data is loaded and its connection disposed at once; no solution
                // runs here, so no connection is kept open.
                var crossSiteData = databaseServers.Select(serverInfo => { using (var connection = ReadHelper.ConnectDB(serverInfo)) return MeetingsAndLabelData.LoadFrom(connection, serverInfo.Server); }).ToList();

                Console.Write("Performing Cross Size Checks... ");
                // Every cross-site check receives the data of all servers and is timed separately.
                var checkResults = crossSiteChecks.Select(check =>
                {
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();

                    var results = check.PerformCheck(crossSiteData);

                    stopwatch.Stop();

                    return (check.Name, stopwatch.Elapsed, results);
                }).ToList();

                // Combined cross-site findings, printed below and added to needsAttention.
                var crossSiteInconsistencies = checkResults.SelectMany(r => r.Item3).ToList();

                if (configuration.Verbose)
                {
                    checkResults.ForEach(r =>
                    {
                        Console.WriteLine($"Execution time for {r.Item1}: {r.Item2}");
                    });
                }

                Console.WriteLine("Done");

                Console.WriteLine($"\n\nFound {crossSiteInconsistencies.Count} cross site inconsistencies: ");

                crossSiteInconsistencies.ForEach((inconsistency) =>
                {
                    Console.WriteLine($"--> {inconsistency}");
                });

                // Cross-site findings alone are enough to print the hints.
                needsAttention |= crossSiteInconsistencies.Count > 0;
            }

            // Print hints when inconsistencies were found
            if (needsAttention)
            {
                // Lists the modes that can act on what was found; auto-preserve expects a login
                // and a department.
                Console.WriteLine("\n\nYou have the following options to solve them:");
                Console.WriteLine("--interactive\t\t\t\tTool asks for each inconsistency how to resolve it.");
                Console.WriteLine("--auto-preserve <login> <department>\tPreserve inconsistent data whenever possible.");
                Console.WriteLine("\t\t\t\t\tOrphaned data is assigned to the user with the login <login> and <department>");
                Console.WriteLine("\t\t\t\t\tDuplicated data is merged");
                Console.WriteLine("--auto-delete\t\t\t\tDelete inconsistent possible.");
            }
        }
    }
}
