/*
 * Hosts a function selector inside a user control and re-raises the selector's two click events as
 * this control's own, so callers subscribe here rather than to the inner selector. When the
 * selector raises an event, the private handler forwards it to the matching On method with this
 * control as sender. That method raises the public event only if something subscribes to it.
 * DataDescriptors reads and writes straight through to the selector, so the list is kept there and
 * not in this class.
 */
using System.Windows.Forms;
using Lanvinia.Helium.Common;
using Lanvinia.Helium.Client;

namespace HeliumExcelAddin
{
    public partial class HeliumTaskPaneControl : UserControl
    {
         public HeliumTaskPaneControl()
        {
            // need to register a delegate here
            InitializeComponent();
            // The selector is created inside InitializeComponent, so these subscriptions must come
            // after that call or they would dereference a null field.
            functionSelectorControl1.FunctionClicked += new FunctionSelectorControl.FunctionClickedHandler(functionSelectorControl1_FunctionClicked);
            functionSelectorControl1.EditFunctionClicked += new FunctionSelectorControl.EditFunctionClickedHandler(functionSelectorControl1_EditFunctionClicked);
        }

        private void functionSelectorControl1_FunctionClicked(object sender, FunctionClickedArgs functionInformation)
        {
            // Passes this control instead of the inner selector as sender, so listeners see the
            // task pane as the event's source.
            OnFunctionClicked(this, functionInformation);
        }

        private void functionSelectorControl1_EditFunctionClicked(object sender, FunctionClickedArgs functionInformation)
        {
            OnEditFunctionClicked(this, functionInformation);
        }


        public DataDescriptorDto[] DataDescriptors
        {
            get
            {
                return functionSelectorControl1.DataDescriptors;
            }
            set
            {
                functionSelectorControl1.DataDescriptors = value;
            }
        }

        public delegate void FunctionClickedHandler(object sender, FunctionClickedArgs functionInformation);

        public delegate void EditFunctionClickedHandler(object sender, FunctionClickedArgs functionInformation);

        /// <summary>
        /// Fired when the user clicks an item in the list.
        /// </summary>
        public event FunctionClickedHandler FunctionClicked;

        /// <summary>
        /// Fired when the user asks to edit an item in the list.
        /// </summary>
        public event EditFunctionClickedHandler EditFunctionClicked;

 
        protected void OnEditFunctionClicked(object sender, FunctionClickedArgs functionInformation)
        {
            // Without this check, raising the event with no subscribers would throw a
            // NullReferenceException.
            if (EditFunctionClicked != null)
            {
                EditFunctionClicked(sender, functionInformation);
            }
        }

        protected void OnFunctionClicked(object sender, FunctionClickedArgs functionInformation)
        {
            //If something is listening for the event then fire it.
            if (FunctionClicked != null)
            {
                FunctionClicked(sender, functionInformation);
            }
        }


    }
}
