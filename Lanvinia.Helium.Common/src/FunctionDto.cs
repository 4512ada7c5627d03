namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Describes a function the server can run: a normal function, a partial function based on
  /// BaseName, or a workflow
  /// </summary>
  public class FunctionDto
  {
    public string Name { get; set; }

    public string DisplayName { get; set; }

    public string BaseName { get; set; }

    public string ToolTip { get; set; }

    public string HelpUri { get; set; }

    public string DialogName { get; set; }

    public string OutputDialogName { get; set; }

    public FunctionType FunctionType { get; set; }

    public FunctionMultiplicity Multiplicity { get; set; }

    public ParameterDto[] InputParameters { get; set; }

    /// <summary>
    /// The saved inputs of a partial function, one per input parameter, null where not saved
    /// </summary>
    public HeliumDataDto[] PartialInputs { get; set; }
  }
}
