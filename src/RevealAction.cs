/*
 * A reveal candidate storing the square's row, column and score; Index stays 0.
 */
using System;
using UnityEngine;

public class RevealAction : AIAction
{
    public int Row;
    public int Col;
    public RevealAction(int row,int col,int score)
    {
        Row = row;
        Col = col;
        EvalResult = score;
        ActionType = Type.Reveal;
    }
}
