/// <summary>
/// A board square: row, column and its Soldier, null once emptied.
/// </summary>
public class Grid
{
    public Soldier soldier;
    public int row;
    public int col;
}
