/// <summary>
/// Adds nothing to ToolboxItem; its data is entirely the inherited fields.
/// </summary>
public class ToolboxComponent : ToolboxItem {
}
