namespace HeliumAddinInterfaces
{
    /// <summary>
    /// A plug-in, found in the excelplugin folder, that takes over placing the data of the types
    /// it handles.
    /// </summary>
    public interface IHeliumExcelAddinPlugin
    {
        bool HandlesType(string typeName);
    }
}
