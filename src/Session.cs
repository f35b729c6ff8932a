public class Session : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Sent with every request by all scripts shown here.
    /// </summary>
    public static string password_static;

}
