/*
 * A candidate AI move or reveal with a score; sorting by CompareTo puts the highest-scoring action
 * last.
 */
using UnityEngine;

public class AIAction : System.IComparable<AIAction>
{
    public enum Type
    {
        Move,
        Reveal
    }
    protected Type ActionType;
    public int Index;
    protected int EvalResult;

    public Type GetActionType()
    {
        return ActionType;
    }

    public void AddScore(int score)
    {
        EvalResult += score;
    }

    public int CompareTo(AIAction other)
    {
        return EvalResult.CompareTo(other.EvalResult);
    }
}
