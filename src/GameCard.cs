/// <summary>
/// Card identifiers; the tool type values match GameGlobal.AllToolType.
/// </summary>
public class GameCard
{
    public enum ToolTypeID
    {
        Aim = 0,
        Eye = 1
    }
}
