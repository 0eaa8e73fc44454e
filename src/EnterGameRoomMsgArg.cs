/*
 * Data classes for the room-entry and fish-refresh messages, which WebSocketManager's reflection
 * reader fills field by field. Lists arrive as a 2-byte count followed by their elements, and a
 * count of 0 becomes null. Object-typed fields take no bytes on the wire.
 * EnterRoomData.parseReceive runs after decoding: it merges the per-index extras and fight stats
 * into each roomPlayers entry and records the local player's place.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 进入房间相应
/// </summary>
public class EnterRoomData
{
    public Int16 code;
    public Int32 playerid;
    public Int32 roomid;
    public Int32 timestamp;
    public Int32 freezeTime;
    public List<roomPlayers> _roomPlayers; // roomPlayers
    public List<fishes> _fishes; // fishes
    public List<playerExtras> _playerExtras; // playerExtras
    public List<playerFights> _playerFights; // playerFights
    public Int32 redStoneNum;
    public Int32 purpleStoneNum;
    public Int32 yelloStoneNum;
    public Int32 stoneKeyNum;
    public Int32 pirateBoxCoin;
    public List<drills> _drills; // drills
    public int pearlCoolTime;
    public List<godPlayers> godPlayers;
    public Object playerPlace;
    /// <summary>
    /// Lists are paired by index, so _playerExtras[i] and _playerFights[i] belong to
    /// _roomPlayers[i]. A missing entry leaves that player's merged fields null, and an empty
    /// player list leaves playerPlace null.
    /// </summary>
    public void parseReceive()
    {
        if(_roomPlayers == null || _roomPlayers.Count==0)
        {
            return;
        }
        for (int i = 0; i < _roomPlayers.Count; i++)
        {
            roomPlayers item = _roomPlayers[i];
            // If several entries share playerid, the last one's place wins. With no match,
            // playerPlace stays null.
            if (item.id == playerid)
            {
                playerPlace = item.place;
            }
            if (_playerExtras != null && i < _playerExtras.Count)
            {
                playerExtras ex = _playerExtras[i];                        
                item.isNobe = ex.isNoble;
                item.skinId = ex.skinid;
            }
            if (_playerFights != null && i < _playerFights.Count)
            {
                playerFights ft = _playerFights[i];
                item.shots = ft.shots;
                item.score = ft.score;
            }
        }
    }
}

public class roomPlayers
{
    public Int32 id;
    public byte place;
    public Int32 level;
    public Int32 coins;
    public Int32 jewels;
    public string name;
    public string photo;
    public Byte vipLevel;
    public Byte vipSkin;
    /// <summary>
    /// isNobe, skinId, shots and score decode as null; parseReceive then fills them with a boxed
    /// byte, a boxed Int16 and two boxed Int32 values.
    /// </summary>
    public Object isNobe;
    public Object skinId;
    public Object shots;
    public Object score;
    public Object isEnterRoom;
}

public class fishes
{
    public byte type;
    public Int32 id;
    public string name;
    public Int32 time;
    public Int16 path;
    /// <summary>
    /// A count of 0 on the wire leaves _dead null rather than empty.
    /// </summary>
    public List<dead> _dead; // dead
}

public class dead
{
    public Int32 index;
}

public class playerExtras
{
    public byte isNoble;
    public Int16 skinid;
}

public class playerFights
{
    public Int32 shots;
    public Int32 score;
}

public class drills
{
    public byte place;
    public byte state;
    public Int32 overTime;
}

public class RefreshFishData
{
    public Int32 timestamp;
    public List<fishes> fishes; // fishes
}

public class godPlayers
{
    public Int32 userId;
    public byte place;
    public string userName;
    public Int32 title;
}
