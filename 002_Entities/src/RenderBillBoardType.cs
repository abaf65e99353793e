/// <summary>
/// Defines orientation type of render billboard.
/// </summary>
public enum RenderBillBoardType
{
	/// <summary>
	/// Member order fixes the serialized integer values, so append new orientations at the end.
	/// </summary>
	Normal, Horizontal, Vertical
}
