/*
 * Carries the clicked function and the data descriptors that were current at the click to handlers
 * of the selector's click events.
 */
using System;
using Lanvinia.Helium.Common;

namespace Lanvinia.Helium.Client
{
    public class FunctionClickedArgs: EventArgs
    {
        private FunctionDto function;
        private DataDescriptorDto[] dataDescriptors;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="function">Clicked function.</param>
        public FunctionClickedArgs(FunctionDto function, DataDescriptorDto[] dataDescriptors)
        {
            this.function = function;
            // Both arguments are stored as references, not copies, so DataDescriptors hands back
            // the caller's own array.
            this.dataDescriptors = dataDescriptors;
        }

        /// <summary>
        /// Function.
        /// </summary>
        public FunctionDto Function
        {
            get { return function; }
        }

        /// <summary>
        /// DataDescriptors
        /// </summary>
        public DataDescriptorDto[] DataDescriptors
        {
            get
            {
                return dataDescriptors;
            }
        }
    }
}
