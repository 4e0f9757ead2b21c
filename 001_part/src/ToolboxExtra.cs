/// <summary>
/// An empty ToolboxItem subclass, so it holds just the base label, icons and flags.
/// </summary>
public class ToolboxExtra : ToolboxItem {
}
