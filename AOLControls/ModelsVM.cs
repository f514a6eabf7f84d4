namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>
    /// The view model of a model in the shell's model lists (MainWindow keeps a list of them).
    /// </summary>
    public class ModelsVM
    {
    }
}
