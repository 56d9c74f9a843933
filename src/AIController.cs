/*
 * Mirrors the networked game in a local GameRoundData by subscribing to remoteAdapter events in
 * Start, then after StartGame runs a coroutine loop that acts whenever a count-time event names
 * this AI's order. Each turn it waits a random 0.5 to 2 seconds, scores reveal candidates for
 * unexposed squares and move candidates for its own exposed soldiers into ActionList, and sends
 * the highest-scoring one back through remoteAdapter. SharedGridList and ActionList are reused
 * fields, cleared and rebuilt on every evaluation.
 */
using UnityEngine;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;

public class AIController : MonoBehaviour
{
    /// <summary>
    /// Compared with each entry of the order list in Remote_OnSetOrder; if none matches,
    /// PlayerOrder keeps its previous value.
    /// </summary>
    public string SID = "AI";
    /// <summary>
    /// Matched against Soldier.Belong to tell own pieces from enemies and against the player order
    /// in count-time events to detect this AI's turn.
    /// </summary>
    public int PlayerOrder;
    public RemoteAdapter remoteAdapter;

    private readonly GameRoundData GameData = new GameRoundData();
    private List<Grid> SharedGridList = new List<Grid>();
    private List<AIAction> ActionList = new List<AIAction>();
    /// <summary>
    /// Set by Remote_OnCountTime and cleared in RunCo after one evaluation, so each turn signal
    /// yields at most one action.
    /// </summary>
    private bool MyActingTurn;

    void Start()
    {        
        // These handlers keep GameData in step with the server so EvalGrid scores the current
        // board.
        remoteAdapter.OnSetOrder += Remote_OnSetOrder;
        remoteAdapter.OnActivePlayer += Remote_OnActivePlayer;
        remoteAdapter.OnCountTime += Remote_OnCountTime;
        remoteAdapter.OnRevealCharacter += Remote_OnRevealCharacter;
        remoteAdapter.OnMoveCharacter += Remote_OnMoveCharacter;
        remoteAdapter.OnUseProtectMask += Remote_OnUseProtectMask;
        remoteAdapter.OnNewRound += Remote_OnNewRound;
    }  

    private void Remote_OnNewRound()
    {
        // Ages every protect mask by one round and drops the ones that have run out.
        GameData.UpdateProtectMask();
    }

    private void Remote_OnUseProtectMask(int row, int col, int last, int type, int belong)
    {
        // The mask is keyed by square and lasts for last rounds; type and belong are not read.
        GameData.SetProtectMask(row, col, last);
    }

    private void Remote_OnSetOrder(string[] sessionid)
    {
        // The first matching session id sets the order, which is its position in the list.
        for (int i = 0; i < sessionid.Length; ++i)
        {
            if (sessionid[i] == SID)
            {
                PlayerOrder = i;
                break;
            }
        }
    }

    public void StartGame(int roomsize)
    {
        // Each player adds 16 squares; with 8 columns a room of 2 gives 32 squares in 4 rows. The
        // board must exist before RunCo calls EvalGrid.
        int gridcount = roomsize * 16;
        GameData.InitializeGrids(gridcount);
        StartCoroutine("RunCo");
    }

    IEnumerator RunCo()
    {
        // enabled is checked only after an action, so disabling the component ends the loop only
        // once the current turn has run.
        do
        {
            yield return new WaitUntil(() =>
            {
                return MyActingTurn;
            });
            // AI delay
            yield return new WaitForSeconds(Random.Range(0.5f, 2.0f));
            EvalGrid();
            // Cleared even when EvalGrid sent nothing because the candidate list was empty.
            MyActingTurn = false;
        } while (enabled);
    }

    private void Remote_OnMoveCharacter(int srcrow, int srccol, int targetrow, int targetcol)
    {                      
        // Capture and trade results are applied by GameData, not decided here.
        GameData.MoveCharacter(srcrow,srccol,targetrow,targetcol);
    }

    private void Remote_OnRevealCharacter(int row, int col, int type, int belongto)
    {
        GameData.RevealCharacter(row, col, type, belongto);
    }


    private void Remote_OnCountTime(int time, int playerorder, int act_no)
    {
        // Only events for this AI's order start a turn; time and act_no are not read.
        if (playerorder == PlayerOrder)
        {
            MyActingTurn = true;
        }
    }

    private void Remote_OnActivePlayer(string sessionid)
    {
      
    }

    /// <summary>
    /// An unexposed square yields one reveal candidate and an own exposed soldier up to four move
    /// candidates; exposed enemies and emptied squares yield none.
    /// </summary>
    private void EvalGrid()
    {
        Grid[] grids = GameData.GetAllGrids();
        ActionList.Clear();
        for(int i=0;i<grids.Length;++i)
        {
            if(grids[i].soldier != null)
            {
                Grid me = grids[i];
                if (!me.soldier.Exposed)
                {
                    DoRevealEval(i);
                    continue;
                }
                if(me.soldier.Belong == PlayerOrder)
                {
                    DoMoveEval(i);
                    continue;
                }
            }
        }
        // Sorts ascending by score, so the best candidate is the last element; List.Sort is
        // unstable, so ties have no fixed order.
        ActionList.Sort();
        if (ActionList.Count == 0)
            return;
        AIAction best = ActionList[ActionList.Count - 1];
        if (best.GetActionType() == AIAction.Type.Move)
        {
            MoveAction mv = best as MoveAction;
            Grid src = grids[best.Index];
            // The target is source plus delta; for example a soldier at row 2, column 3 with delta
            // (1, 0) is sent to row 3, column 3.
            remoteAdapter.MoveCharacter(PlayerOrder, src.row,src.col,src.row+mv.DeltaRow,src.col + mv.DeltaCol);
        }
        else
        {
            RevealAction rv = best as RevealAction;        
            // Uses the stored row and column because RevealAction never sets Index.
            remoteAdapter.Reveal(PlayerOrder, rv.Row,rv.Col);               
        }
    }

    /// <summary>
    /// 准备一个九宫格
    /// </summary>
    void PrepareSearchQuad(int row, int col,int ignoreIdx, int radius = 2)
    {
        Grid[] grids = GameData.GetAllGrids();
        // The clamp limit is the row count, which is the total square count divided by ColCount;
        // the end bounds are exclusive.
        int rowstart = Mathf.Clamp(row - radius, 0, grids.Length/GameGlobal.ColCount);
        int rowend = Mathf.Clamp(row + radius + 1, 0, grids.Length / GameGlobal.ColCount);
        int colstart = Mathf.Clamp(col - radius, 0,GameGlobal.ColCount);
        int colend = Mathf.Clamp(col + radius + 1, 0, GameGlobal.ColCount);
        // drop is the centre square; with radius 1 at row 0, column 0 the bounds are rows 0 to 1
        // and columns 0 to 1, giving 4 squares, 3 after dropping the centre.
        int drop = row * GameGlobal.ColCount + col;
        SharedGridList.Clear();
        for (int i = rowstart;i< rowend;++i)
        {
            for(int j = colstart;j< colend;++j)
            {
                int idx = GameGlobal.ColCount * i + j;
                if (idx < 0 || idx >= grids.Length || idx == drop || ignoreIdx == idx)
                    continue;
                SharedGridList.Add(grids[idx]);
            }
        }
    }

    private bool CanKill(Soldier killer,Soldier victim)
    {
        // 士兵可以杀将
        if (killer.SoldierType == (int)GameGlobal.SoldierType.Bing)
            return victim.SoldierType == (int)GameGlobal.SoldierType.Jiang;
        
        // 将可以杀除士兵外的棋子
        if (killer.SoldierType == (int)GameGlobal.SoldierType.Jiang)
            return victim.SoldierType != (int)GameGlobal.SoldierType.Bing;
        
        // Otherwise an equal or higher type value wins; Che (3) can take Ma (2) or another Che but
        // not Xiang (4).
        return killer.SoldierType >= victim.SoldierType;
    }

    /// <summary>
    /// 落点时的计算
    /// </summary>
    int FurtherMoveEval(int grididx,int ignoreidx)
    {
        // Scores the landing square by its four neighbours: each enemy the mover could take adds
        // its Importance, each it could not subtracts it. ignoreidx is the mover's origin; it is
        // skipped as a neighbour and supplies the mover's soldier, since the move has not been
        // applied.
        Grid[] grids = GameData.GetAllGrids();
        int evalresult = 0;
        Grid src = grids[grididx];
        for(int i=0;i<GameRoundData.SharedDir.Length;++i)
        {
            int[] dir = GameRoundData.SharedDir[i];
            int row = src.row + dir[0];
            int col = src.col + dir[1];
            int dstidx = row * GameGlobal.ColCount + col;
            // The bounds test rejects off-board coordinates before dstidx is used as an index.
            if (dstidx == ignoreidx || row < 0 || row >= grids.Length / GameGlobal.ColCount || col < 0 || col >= GameGlobal.ColCount)
                continue;
            Grid tmp = grids[dstidx];            
            // Belong >= 0 leaves out unrevealed soldiers, whose Belong is still -1; a Che next to
            // an enemy Ma adds 300.
            if (tmp.soldier != null && tmp.soldier.Belong != PlayerOrder && tmp.soldier.Belong >= 0)
            {
                // 敌方兵种
                if (CanKill(grids[ignoreidx].soldier, tmp.soldier))
                {
                    evalresult += GameGlobal.Importance[tmp.soldier.SoldierType];
                }
                else
                {
                    evalresult -= GameGlobal.Importance[tmp.soldier.SoldierType];
                }
            }
        }
        return evalresult;
    }

    // 移动评估函数
    private void DoMoveEval(int grididx)
    {
        // Each of the four directions gives one candidate unless it is off the board, protected,
        // or holds a soldier the mover cannot take.
        Grid[] grids = GameData.GetAllGrids();
        Grid src = grids[grididx];        
        for(int i=0;i<GameRoundData.SharedDir.Length;++i)
        {
            int[] dir = GameRoundData.SharedDir[i];
            int row = src.row + dir[0];
            int col = src.col + dir[1];
            int eval = GameGlobal.Importance[src.soldier.SoldierType];
            int dstidx = row * GameGlobal.ColCount + col;
            if (row < 0 || row >= grids.Length / GameGlobal.ColCount || col < 0 || col >= GameGlobal.ColCount)            
                continue;
            
            Grid dst = grids[dstidx];
            // A masked square is never chosen as a target.
            if (GameData.HasProtectMask(row, col))
                continue;
            if(!GameGlobal.IsSimple)
                eval += FurtherMoveEval(dstidx, grididx);
            // Unrevealed squares still hold a Soldier with Belong -1, so they, own pieces and
            // stronger enemies all reach the continue.
            if (dst.soldier != null)
            {                
                // 敌方兵种
                if (dst.soldier.Belong != PlayerOrder && dst.soldier.Belong >= 0 && CanKill(src.soldier, dst.soldier))
                    eval += GameGlobal.Importance[dst.soldier.SoldierType];
                else
                    continue;
            }
            else
            {
                // 走这里而不是上面是因为，敌方兵种的移动是要优先于空格子的。
                eval = (eval - GameGlobal.Importance[src.soldier.SoldierType]) + Random.Range(0, 10);
            }
            ActionList.Add(new MoveAction(grididx, dir[0], dir[1], eval));
        }       
    }

    private void DoRevealEval(int grididx)
    {
        // Scores a reveal from the surrounding squares, radius 1 in simple mode and 2 otherwise:
        // each empty or unexposed square adds a random 0 to 15, each own exposed soldier 10 and
        // each enemy exposed soldier -5.
        Grid[] grids = GameData.GetAllGrids();
        Grid src = grids[grididx];
        PrepareSearchQuad(src.row, src.col,grididx,GameGlobal.IsSimple ? 1 : 2);
        int scoreresult = 0;
        foreach(var i in SharedGridList)
        {
            if(i.soldier == null || !i.soldier.Exposed)
            {
                scoreresult += Random.Range(0, 16);
                continue;
            }
            if (i.soldier.Belong == this.PlayerOrder)
                scoreresult += 10;
            else
                scoreresult += -5;
        }
        // A corner square in simple mode with three unexposed neighbours scores 0 to 45.
        ActionList.Add(new RevealAction(src.row, src.col, scoreresult));
    }    
}
