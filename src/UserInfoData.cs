/// <summary>
/// Plain user record: uid, coin, goldCoin and shake are integers, while coinRmb and the other
/// fields are strings.
/// </summary>
public class UserInfoData
{
    public int uid;
    public int coin;
    public string coinRmb;
    public int goldCoin;
    public string kv;
    public string sk;
    public int shake;
    public string nk;
    public string area;
    public string img;
}
