namespace UpdateConnected.ViewModels
{
    /// <summary>
    /// Base for the view models of the program's windows.
    /// </summary>
    internal class ThemedWindowViewModel : ObservableObject
    {
    }
}
