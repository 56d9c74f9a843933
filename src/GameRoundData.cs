/*
 * Local copy of the board as a flat Grid array indexed row * ColCount + col, plus protect masks
 * keyed the same way with a remaining-round count. InitializeGrids must run first and gives every
 * square a hidden Soldier. RevealCharacter, MoveCharacter and SetProtectMask apply server events,
 * while UpdateProtectMask ages the masks once per round.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 本地计算的游戏过程数据
/// </summary>
public class GameRoundData 
{
    /// <summary>
    /// Row and column deltas in the order up, left, down, right.
    /// </summary>
    public static readonly int[][] SharedDir = new int[][]
    {
        // 就是上下左右四个方向
            new int[] { -1, 0 },
            new int[] { 0, -1 },
            new int[] { 1, 0 },
            new int[] { 0, 1 }
    };

    // 以本地为视角（这里我是上北下南，左西右东）
    private Grid[] grids;
    /// <summary>
    /// Maps a flat square index to the rounds the mask has left.
    /// </summary>
    private Dictionary<int, int> ProtectMask = new Dictionary<int, int>();

    public void InitializeGrids(int count)
    {
        grids = new Grid[count];
        for (int i = 0; i < count; ++i)
        {
            // With 8 columns, index 10 becomes row 1, column 2.
            this.grids[i] = new Grid {
                row = i / GameGlobal.ColCount,
                col = i % GameGlobal.ColCount,
                soldier = new Soldier()
            };
        }
    }

    /// <summary>
    /// 根据OP返回结果
    /// </summary>
    /// <returns>0：落子成功，1：互相抵消，2：击杀吃子</returns>
    public int MoveCharacter(int srcrow, int srccol, int targetrow, int targetcol)
    {
        int srcidx = srcrow * GameGlobal.ColCount + srccol;
        int dstidx = targetrow * GameGlobal.ColCount + targetcol;
        Debug.Log("GameRoundData MoveCharacter src soldier==null?" + (grids[srcidx].soldier == null));
        if (grids[dstidx].soldier == null)
        {
            grids[dstidx].soldier = grids[srcidx].soldier;
            grids[srcidx].soldier = null;
            return 0;
        }
        
        // Equal types remove both soldiers; any other pair lets the mover replace the target, as
        // strength is not compared here.
        if(grids[dstidx].soldier.SoldierType == grids[srcidx].soldier.SoldierType)
        {
            // 同归于尽
            grids[srcidx].soldier = null;
            grids[dstidx].soldier = null;
            return 1;
        }        
        grids[dstidx].soldier = grids[srcidx].soldier;
        grids[srcidx].soldier = null;
        return 2;
    }

    /// <summary>
    /// 根据OP设置棋盘对象
    /// </summary>
    public void RevealCharacter(int row, int col, int type, int belongto)
    {
        int dstidx = row * GameGlobal.ColCount + col;
        var dst = grids[dstidx];
        // Changes the Soldier object in place, so the square must still hold one.
        dst.soldier.Belong = belongto;
        dst.soldier.SoldierType = type;
        dst.soldier.Exposed = true;
    }

    public void SetProtectMask(int row, int col, int last)
    {
        int key = GameGlobal.ColCount * row + col;
        // Dictionary.Add throws if the square already has a mask.
        ProtectMask.Add(key, last);
    }
    
    /// <summary>
    /// 更新ProtectMask，将失效的Mask返回
    /// </summary>
    public List<int> UpdateProtectMask()        
    {
        List<int> lstRemoveKeys = new List<int>(ProtectMask.Count);
        List<int> lstDecreaseKeys = new List<int>(ProtectMask.Count);
        // Keys are collected first because the dictionary cannot be changed while it is
        // enumerated.
        foreach (var i in ProtectMask)
        {
            // A mask set with last 5 counts down to 0 over five calls and is removed on the sixth.
            if(i.Value == 0)
            {
                lstRemoveKeys.Add(i.Key);
                continue;
            }
            lstDecreaseKeys.Add(i.Key);
        }

        foreach(var i in lstDecreaseKeys)
        {
            ProtectMask[i] = ProtectMask[i] - 1;
        }

        foreach(var i in lstRemoveKeys)
        {
            ProtectMask.Remove(i);
        }

        return lstRemoveKeys;
    }

    public bool HasProtectMask(int row, int col)
    {
        int key = GameGlobal.ColCount * row + col;
        return ProtectMask.ContainsKey(key);
    }
    
    public Grid[] GetAllGrids()
    {
        // Returns the live array, so changes made through it change the board.
        return grids;
    }
}
