/*
 * Upgrade result holding three counted lists: 12-byte propertys entries and 8-byte propInfos
 * entries. WebSocketManager calls parseReceive by reflection after decoding.
 */
using System.Collections.Generic;

public class CannonUpgradeData
{    
    public List<propertys> propertyChange; // propertys
    public List<propInfos> boxAward; // propInfos
    public List<propInfos> props; // propInfos
    public void parseReceive()
    {
        if (propertyChange != null && propertyChange.Count > 0)
        {
            PropertyChangeData pcd = new PropertyChangeData();
            pcd.propertys = propertyChange;
        }
    }
}
