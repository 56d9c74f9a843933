/// <summary>
/// A piece; Belong and SoldierType stay -1 until revealed.
/// </summary>
public class Soldier
{
    public bool Exposed;
    public int Belong = -1;
    public int SoldierType = -1;
}
