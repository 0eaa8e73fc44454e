/*
 * Implements the login state of the game state machine. Its lifecycle methods and scene handlers
 * have empty bodies, and the SDK-success handler forwards to the static Login.
 */
using UnityEngine;

public class LoginState : IState
{
    public const string PlayerPrefs_Account = "JY_Frist_Project_Account";
    public const string PlayerPrefs_Password = "JY_Frist_Project_Password";

    public enum LoginEnum
    {
        NormalLogin,    // 正常登陆
        ChangeRole,     // 角色切换登陆
    }

    /// <summary>
    /// Defaults to a normal login; the enum also allows a role-switch login.
    /// </summary>
    public LoginEnum loginType = LoginEnum.NormalLogin;

    public void Enter(params object[] args)
    {
    }


    void OnSDKSuccess(GameEventTypes eventType, params object[] args)
    {
        Login();
    }

    static public void Login()
    {
    }

    public void Exit()
    {
       
    }

    public void LateUpdate()
    { }

    void OnExitScene(GameEventTypes eventType, params object[] args)
    {
       
    }

    void OnEnterScene(GameEventTypes eventType, params object[] args)
    {
       
    }

    public void Update()
    { }


}
