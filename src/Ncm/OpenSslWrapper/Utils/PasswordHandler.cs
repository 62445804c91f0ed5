namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils
{
    /// <summary>
    /// Supplies a password.
    /// </summary>
    /// <param name="verify">True when the password protects data being written.</param>
    /// <param name="arguments">Caller data, may be null.</param>
    /// <returns>The password.</returns>
    public delegate string PasswordHandler(bool verify, object arguments);
}
