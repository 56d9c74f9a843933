/// <summary>
/// A move candidate: Index is the source square, the deltas give the step, and the score sets its
/// rank.
/// </summary>
public class MoveAction : AIAction
{
    public int DeltaRow;
    public int DeltaCol;
    public MoveAction(int index, int dtrow, int dtcol, int score)
    {
        Index = index;
        DeltaRow = dtrow;
        DeltaCol = dtcol;
        EvalResult = score;
        ActionType = Type.Move;
    }
}
