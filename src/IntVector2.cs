/// <summary>
/// Mutable pair of integer x and y values, set together by the constructor.
/// </summary>
internal struct IntVector2
{
	public IntVector2(int x, int y) { this.x = x; this.y = y; }

	public int x;
	public int y;
}
