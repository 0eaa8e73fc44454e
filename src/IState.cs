/// <summary>
/// State contract: Enter with variadic arguments, Exit, Update and LateUpdate hooks.
/// </summary>
public interface IState
{
	void Enter(params object[] args);
	void Exit();
	void Update();
	void LateUpdate();
}
