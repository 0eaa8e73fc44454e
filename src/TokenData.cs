/// <summary>
/// Holds access and refresh token strings with expireIn, account, nickname, head image, user id and
/// visitor flag, without logic.
/// </summary>
public class TokenData
{
    public string accessToken;
    public string account;
    public int expireIn;
    public string headImg;
    public int laveNickNameCount;
    public string nickName;
    public string refreshToken;
    public bool updateNickName;
    public int userId;
    public bool isVisitor;
}
