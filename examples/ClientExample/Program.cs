/*
 * Runs a console walk-through of the client helper. It waits for the service, lists the functions
 * and types some sample values. It then runs those values to completion, through a started
 * process, through a temporary config function and through a saved workflow, deleting both
 * afterwards. RunProcess turns the callback-based wait into a blocking call, and Print writes each
 * output's name, type and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lanvinia.Helium.Client;
using Lanvinia.Helium.Common;

namespace ClientExample
{
    /// <summary>
    /// A caller's part of the client library against a running Helium service (HELIUM_ENDPOINT).
    /// </summary>
    static class Program
    {
        static int Main()
        {
            ClientHelper helper = ClientHelper.Instance;
            // Returns exit code 1, with no further calls, when the helper reports the service not
            // ready.
            if (!helper.WaitHeliumReady())
            {
                Console.WriteLine("The Helium service cannot be reached");
                return 1;
            }
            Console.WriteLine("Ready: client {0}, service version {1}", helper.UUID, helper.GetPublishedVersion());

            Console.WriteLine("Functions:");
            foreach (FunctionDto function in helper.GetAllFunctions(false))
            {
                Console.WriteLine("  {0} [{1}] ({2}): {3}", function.DisplayName, function.Name,
                    string.Join(", ", function.InputParameters.Select(p => p.Name)), function.ToolTip);
            }

            // These three strings are both the sample for type guessing and the data passed to
            // every run below.
            string[] values = { "4", "2.25", "10" };
            DataTypeDto type = helper.GuessDataTypeForData(values);
            Console.WriteLine("{0} is typed {1}; the header \"Born (Date)\" is typed {2}", string.Join(", ", values), type.TypeName,
                helper.GuessTypeFromHeader("Born (Date)").TypeName);
            HeliumDataDto data = helper.CreateHeliumData(type.TypeName, "Values", values);

            Print("Square Root, run to completion", helper.CreateProcessAndRunToCompletion("SquareRoot", new[] { data }, 10000));

            // The second input is typed Integer by name rather than guessed.
            HeliumDataDto second = helper.CreateHeliumData("Integer", "Second", new[] { "1", "2", "3" });
            Print("Add, run through a process", RunProcess(helper, helper.StartInitializedProcess("Add", new[] { data, second })));

            // PartialInputs holds one entry per input of the base function, null where nothing is
            // saved. Here only the second input, decimal places 1, is saved.
            FunctionDto config = new FunctionDto
            {
                Name = "RoundToOnePlace",
                DisplayName = "Round to 1 place",
                BaseName = "Round",
                PartialInputs = new[] { null, helper.CreateHeliumData("Integer", "Decimal Places", "1") }
            };
            Console.WriteLine("Config function {0} added: {1}", config.Name, helper.AddOrReplaceConfigFunction(config));
            Print("Round to 1 place", RunProcess(helper, helper.StartInitializedConfigProcess(helper.GetFunctionByName(config.Name), new[] { data })));
            Console.WriteLine("Config function {0} deleted: {1}", config.Name, helper.DeleteConfigFunction(config));

            // The workflow steps are function names separated by |, the same form the workflow
            // dialog shows.
            Console.WriteLine("Workflow saved: {0}", helper.SaveWorkflow("RootThenReciprocal", "SquareRoot|Reciprocal"));
            Print("Workflow " + helper.GetWorkflowByName("RootThenReciprocal").ToolTip,
                helper.CreateProcessAndRunToCompletion("RootThenReciprocal", new[] { data }, 10000));
            helper.DeleteWorkflow("RootThenReciprocal");
            // The lookup after deletion should return null, so True means the workflow is gone.
            Console.WriteLine("Workflow deleted: {0}", helper.GetWorkflowByName("RootThenReciprocal") == null);
            return 0;
        }

        /// <summary>
        /// Waits for the started process and returns its outputs.
        /// </summary>
        static IList<HeliumDataDto> RunProcess(ClientHelper helper, ProcessDto process)
        {
            IList<HeliumDataDto> outputs = null;
            // The event starts unsignalled and the callback sets it, so WaitOne blocks this thread
            // until the results arrive.
            ManualResetEvent done = new ManualResetEvent(false);
            helper.WaitForCompletion(process, results =>
            {
                // The results are assigned before Set, so they are in place when WaitOne returns.
                outputs = results;
                done.Set();
            });
            done.WaitOne();
            return outputs;
        }

        static void Print(string title, IList<HeliumDataDto> outputs)
        {
            Console.WriteLine(title + ":");
            // A null result prints only the title.
            foreach (HeliumDataDto output in outputs ?? new HeliumDataDto[0])
            {
                Console.WriteLine("  {0} ({1}): {2}", output.Name, output.DataType.TypeName, string.Join(", ", output.Data));
            }
        }
    }
}
