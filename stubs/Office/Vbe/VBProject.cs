// Stands in for the VBA project of a workbook (Microsoft.Vbe.Interop: VBProject, VBComponents,
// VBComponent, CodeModule): its modules and their code, kept as text (no VBA runs here).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Vbe.Interop
{
    public enum vbext_ComponentType { vbext_ct_StdModule = 1 }

    public class VBProject
    {
        public VBComponents VBComponents { get; } = new VBComponents();
    }

    public class VBComponents : IEnumerable
    {
        private readonly List<VBComponent> list = new List<VBComponent>();

        public int Count => list.Count;

        /// <summary>Adds a module named "ModuleN".</summary>
        public VBComponent Add(vbext_ComponentType ComponentType)
        {
            var component = new VBComponent { Name = "Module" + (list.Count + 1) };
            list.Add(component);
            return component;
        }

        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public class VBComponent
    {
        public string Name { get; set; }
        public CodeModule CodeModule { get; } = new CodeModule();
    }

    public class CodeModule
    {
        private string code = "";

        public void AddFromString(string String)
        {
            code += String + "\n";
        }
    }
}
