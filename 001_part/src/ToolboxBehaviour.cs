/// <summary>
/// A ToolboxItem subtype that adds no members and carries only the inherited item fields.
/// </summary>
public class ToolboxBehaviour : ToolboxItem {
}
