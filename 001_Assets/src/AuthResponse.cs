/// <summary>
/// Holds an authentication reply: access and refresh tokens, a verification-required flag, and
/// bounce status with its count.
/// </summary>
public class AuthResponse
{
    public string token;
    public string refreshToken;
    public bool verificationRequired;
    public bool bounced;
    public int bounceCount;

    public AuthResponse(string token, string refreshToken, bool verificationRequired, bool bounced, int bounceCount)
    {
        this.token = token;
        this.refreshToken = refreshToken;
        this.verificationRequired = verificationRequired;
        this.bounced = bounced;
        this.bounceCount = bounceCount;
    }
}
