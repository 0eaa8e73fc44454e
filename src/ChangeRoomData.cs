/*
 * Holds a room-change message's player lists. After decoding, parseReceive copies each index of
 * _playerExtras and _playerFights into the _roomPlayers entry at the same index.
 */
using System.Collections.Generic;

/// <summary>
/// 切换房间信息
/// </summary>
public class ChangeRoomData
{
    public List<roomPlayers> _roomPlayers; // roomPlayers
    public List<playerExtras> _playerExtras; // playerExtras
    public List<playerFights> _playerFights; // playerFights
    public List<godPlayers> _godPlayers;
    /// <summary>
    /// Returns at once when no players arrived, since a count of 0 decodes as null. Shorter extras
    /// or fights lists leave the remaining players' merged fields null, and _godPlayers is not
    /// touched.
    /// </summary>
    public void parseReceive()
    {
        if (_roomPlayers == null || _roomPlayers.Count == 0)
        {
            return;
        }
        for (int i = 0; i < _roomPlayers.Count; i++)
        {
            roomPlayers item = _roomPlayers[i];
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
