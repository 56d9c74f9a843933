/*
 * Runs the game without a network: CreateRoom makes LocalRoom with a fixed id and the given
 * capacity, GetCurrentRoom returns it, and the other room and loading calls do nothing, leaving
 * all game logic to RemoteAdapter.
 */
using ExitGames.Client.Photon;
using UnityEngine;


public class RemoteAdapterLocal : RemoteAdapter
{

    private PlayerData LocalPlayer; 
    public override void SetRoomReady(string roomid)
    {

    }

    public override void SetConfirmToPlay()
    {

    }

    public override void ReportLoading(int percentage)
    {
    }

    public override void CreateRoom(int roomsize = 2)
    {
        LocalRoom = new Room("1234", roomsize);
    }

    public override void JoinRoom(string roomid)
    {
    }

    public override void Login(string sessionid)
    {
    }

    public override Room GetCurrentRoom()
    {
        return LocalRoom;
    }

    public override void JoinRandomRoom(int roomsize)
    {
     
    }

    public override void LeaveRoom()
    {
        
    }

    public override void ReportLoadFinished()
    {
        
    }
}
