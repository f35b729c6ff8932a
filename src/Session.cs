public class Session : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// The wallet password, set at login or creation and sent with every wallet request.
    /// </summary>
    public static string password_static;

}
