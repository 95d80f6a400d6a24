/// <summary>
/// Scene controller whose IsReady tells the scene loader when it may leave.
/// </summary>
public abstract class PreloaderController : SceneController
{
    public abstract bool IsReady();
}
