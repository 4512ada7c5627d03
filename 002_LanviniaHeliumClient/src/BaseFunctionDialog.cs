using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lanvinia.Helium.Common;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// Base of every function dialog, those loaded from the server's assemblies included. For a
    /// function, Data holds one entry per input parameter (entry i for input i), followed for a
    /// partial function by copies of its saved inputs; Mapping gives for each input the entry that
    /// fills it. Derived dialogs show a field per input, write the user's values into
    /// GetParameterData(i) before closing with OK, and build their fields in OnDataSet.
    /// </summary>
    public class BaseFunctionDialog : Form, IFunctionDialog
    {
        private HeliumDataDto[] data = new HeliumDataDto[0];
        private ParameterMappingDto mapping;
        private bool[] supplied = new bool[0];

        /// <summary>
        /// The data as edited by the dialog.
        /// </summary>
        public HeliumDataDto[] Data
        {
            get { return data; }
        }

        /// <summary>
        /// For each input parameter, the index in Data of its value; null for an output dialog.
        /// </summary>
        public ParameterMappingDto Mapping
        {
            get { return mapping; }
        }

        /// <summary>
        /// True when the dialog could not be prepared: it is not shown and counts as cancelled.
        /// </summary>
        public bool CloseDialog { get; protected set; }

        /// <summary>
        /// The function whose inputs are edited; null for an output dialog, which just shows Data.
        /// </summary>
        protected FunctionDto Function { get; private set; }

        /// <summary>
        /// The data the caller passed: the selection's data, or the outputs for an output dialog.
        /// </summary>
        protected IList<HeliumDataDto> Inputs { get; private set; }

        /// <summary>
        /// True when the saved inputs of a partial function are edited rather than a function run.
        /// </summary>
        protected bool EditingPartialFunction { get; private set; }

        /// <summary>
        /// The value of input parameter parameterIndex of the function.
        /// </summary>
        protected HeliumDataDto GetParameterData(int parameterIndex)
        {
            return data[mapping.Mapping[parameterIndex]];
        }

        /// <summary>
        /// True when the caller's data fills input parameter parameterIndex (the user need not).
        /// </summary>
        protected bool IsSupplied(int parameterIndex)
        {
            return supplied[parameterIndex];
        }

        /// <summary>
        /// Called once Function, Data and Mapping are set, before the dialog is shown.
        /// </summary>
        protected virtual void OnDataSet()
        {
        }

        /// <summary>
        /// Prepares the dialog to run function on data: inputs the mapping leaves at -1 take a
        /// partial function's saved input, else the data last used for the function, else start
        /// empty. With no function the dialog shows data as output.
        /// </summary>
        public void SetInputDataAndFunction(IList<HeliumDataDto> data, FunctionDto function, ParameterMappingDto mapping)
        {
            Inputs = data;
            Function = function;
            EditingPartialFunction = false;
            CloseDialog = false;
            if (function == null)
            {
                this.data = data.ToArray();
                this.mapping = null;
                supplied = new bool[0];
            }
            else
            {
                Prepare(function.InputParameters.Select((p, i) => mapping.Mapping[i] < 0 ? null : data[mapping.Mapping[i]]).ToArray());
            }
            OnDataSet();
        }

        /// <summary>
        /// Prepares the dialog to edit the saved inputs of a partial function; the other inputs
        /// start empty, to be filled by the data the function later runs on.
        /// </summary>
        public void SetPartialInputDataAndFunction(List<HeliumDataDto> inputs, FunctionDto function)
        {
            Inputs = inputs;
            Function = function;
            EditingPartialFunction = true;
            CloseDialog = false;
            Prepare(new HeliumDataDto[function.InputParameters.Length]);
            OnDataSet();
        }

        /// <summary>
        /// The value entered for each input parameter, null where the user left it empty.
        /// </summary>
        public HeliumDataDto[] GetUserEnteredData()
        {
            return Enumerable.Range(0, Function.InputParameters.Length).Select(GetParameterData)
                .Select(d => d.Data.Any(s => !string.IsNullOrEmpty(s)) ? d : null).ToArray();
        }

        /// <summary>
        /// On OK, keeps what the user entered to run the function as its last used data.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!e.Cancel && DialogResult == DialogResult.OK && Function != null && !EditingPartialFunction)
            {
                ClientHelper.Instance.SaveLastUsedData(Function,
                    Enumerable.Range(0, Function.InputParameters.Length).Select(i => supplied[i] ? null : GetParameterData(i)).ToArray());
            }
        }

        private void Prepare(HeliumDataDto[] values)
        {
            try
            {
                ClientHelper helper = ClientHelper.Instance;
                int count = Function.InputParameters.Length;
                int[] map = Enumerable.Range(0, count).ToArray();
                supplied = values.Select(v => v != null).ToArray();

                HeliumDataDto[] lastUsed = new HeliumDataDto[count];
                if (!EditingPartialFunction)
                {
                    helper.LoadLastUsedData(Function, lastUsed);
                }

                if (Function.FunctionType == FunctionType.Partial)
                {
                    // copies of the saved inputs follow the entries of the inputs; the caller's
                    // function keeps its own saved inputs
                    HeliumDataDto[] saved = Function.PartialInputs;
                    helper.MapPartialFunctionData(Function, values);
                    helper.LoadPartialFunctionData(Function, lastUsed);
                    data = Function.PartialInputs;
                    Function.PartialInputs = saved;

                    for (int i = 0, next = count; i < count; i++)
                    {
                        if (saved[i] != null)
                        {
                            if (!supplied[i])
                            {
                                map[i] = next;
                            }
                            next++;
                        }
                    }
                }
                else
                {
                    data = values.Select((v, i) => v ?? lastUsed[i]).ToArray();
                }

                for (int i = 0; i < count; i++)
                {
                    if (data[i] == null)
                    {
                        data[i] = helper.CreateHeliumData(Function.InputParameters[i].DataTypes[0].TypeName, Function.InputParameters[i].Name);
                    }
                }
                mapping = new ParameterMappingDto { Mapping = map };
            }
            catch (Exception ex)
            {
                CloseDialog = true;
                ErrorDialog errorDialog = new ErrorDialog(string.Format(Constants.FunctionDialogInitializingError_DialogName, GetType().FullName), ex.ToString());
                errorDialog.ShowDialog();
            }
        }
    }
}
