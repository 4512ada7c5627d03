using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lanvinia.Helium.Common;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// Base of every function dialog, those loaded from the server's assemblies included. Data holds
    /// the entries the dialog shows, one field each: for a function run, one per input parameter
    /// (entry i for input i, which Mapping gives), followed for a partial function by copies of its
    /// saved inputs; for a partial function edited, one per input it leaves open, then copies of its
    /// saved inputs; for an output dialog, the outputs. Derived dialogs build their fields in
    /// OnDataSet and write the user's values into the entries as the form closes with OK (in
    /// OnFormClosing, before calling the base).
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
        /// True when entry index of Data was not for the user to enter: it comes from the caller's
        /// data, is a saved input of the partial function run, or is an output.
        /// </summary>
        protected bool IsSupplied(int index)
        {
            return supplied[index];
        }

        /// <summary>
        /// Called once Function, Data and Mapping are set, before the dialog is shown.
        /// </summary>
        protected virtual void OnDataSet()
        {
        }

        /// <summary>
        /// Prepares the dialog to run function on data: inputs the mapping leaves at -1 take the
        /// data last used for the function, else start empty. With no function the dialog shows
        /// data as output.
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
                supplied = this.data.Select(d => true).ToArray();
            }
            else
            {
                Prepare(function.InputParameters.Select((p, i) => mapping.Mapping[i] < 0 ? null : data[mapping.Mapping[i]]).ToArray());
            }
            OnDataSet();
        }

        /// <summary>
        /// Prepares the dialog to edit the saved inputs of a partial function; the inputs it leaves
        /// open start empty.
        /// </summary>
        public void SetPartialInputDataAndFunction(List<HeliumDataDto> inputs, FunctionDto function)
        {
            Inputs = inputs;
            Function = function;
            EditingPartialFunction = true;
            CloseDialog = false;
            Prepare(new HeliumDataDto[0]);
            OnDataSet();
        }

        /// <summary>
        /// The entries as the user left them, null where empty.
        /// </summary>
        public HeliumDataDto[] GetUserEnteredData()
        {
            return data.Select(d => d.Data.Any(s => !string.IsNullOrEmpty(s)) ? d : null).ToArray();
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
                    Enumerable.Range(0, Function.InputParameters.Length).Select(i => supplied[i] ? null : data[mapping.Mapping[i]]).ToArray());
            }
        }

        private void Prepare(HeliumDataDto[] values)
        {
            try
            {
                ClientHelper helper = ClientHelper.Instance;
                int count = Function.InputParameters.Length;
                HeliumDataDto[] lastUsed = new HeliumDataDto[count];
                if (!EditingPartialFunction)
                {
                    helper.LoadLastUsedData(Function, lastUsed);
                }

                if (Function.FunctionType == FunctionType.Partial)
                {
                    // copies of the saved inputs follow the entries of the open inputs; the
                    // caller's function keeps its own saved inputs
                    HeliumDataDto[] saved = Function.PartialInputs;
                    helper.MapPartialFunctionData(Function, values);
                    helper.LoadPartialFunctionData(Function, lastUsed);
                    data = Function.PartialInputs;
                    Function.PartialInputs = saved;
                }
                else
                {
                    data = values.Select((v, i) => v ?? lastUsed[i]).ToArray();
                }
                supplied = data.Select((d, i) => i < values.Length ? values[i] != null : !EditingPartialFunction).ToArray();

                for (int i = 0; i < count; i++)
                {
                    if (data[i] == null)
                    {
                        data[i] = helper.CreateHeliumData(Function.InputParameters[i].DataTypes[0].TypeName, Function.InputParameters[i].Name);
                    }
                }
                mapping = new ParameterMappingDto { Mapping = Enumerable.Range(0, count).ToArray() };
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
