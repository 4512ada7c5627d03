namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// The state of one process (one run of a function) on the server
  /// </summary>
  public class ProcessDto
  {
    public int Pid { get; set; }

    public ProcessState State { get; set; }

    public int ProgressPercentage { get; set; }

    public string FunctionDisplayName { get; set; }

    public string FunctionOutputDialogName { get; set; }

    public bool PlaceInBackground { get; set; }

    public int MaxInputDataCount { get; set; }

    public int MaxOutputDataCount { get; set; }

    public string ErrorSummary { get; set; }

    public string ErrorDetails { get; set; }
  }
}
