/*
 * Two login states; Login is 0, so default(LoginStatus) is Login, not UnLogin.
 */
namespace norlelio.LocalModel
{
    public enum LoginStatus
    {
        Login,

        UnLogin
    }
}
