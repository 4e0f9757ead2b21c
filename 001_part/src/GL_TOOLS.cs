/// <summary>
/// Drawing tools as power-of-two flags with NONE as zero, so tools can be OR-combined.
/// </summary>
public enum GL_TOOLS{
	NONE = 0,
	BRUSH=1,
	PENCIL =2,
	ERASER = 4,
	BUCKET = 8,
	MAGIC_BRUSH = 16,
	SPRAY = 32
}
