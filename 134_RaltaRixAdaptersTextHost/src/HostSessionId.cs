namespace RaltaRix.Adapters.Text.Host
{
    /// <summary>
    /// The short name (presentation space id) of a host session. The value of each letter is its character,
    /// so that (char)id gives the short name the HLLAPI calls take; Dynamic is the blank short name the
    /// sessions bound at run time use, None means no session was chosen.
    /// </summary>
    public enum HostSessionId
    {
        None = 0,
        Dynamic = ' ',
        A = 'A', B = 'B', C = 'C', D = 'D', E = 'E', F = 'F', G = 'G', H = 'H', I = 'I', J = 'J', K = 'K', L = 'L', M = 'M',
        N = 'N', O = 'O', P = 'P', Q = 'Q', R = 'R', S = 'S', T = 'T', U = 'U', V = 'V', W = 'W', X = 'X', Y = 'Y', Z = 'Z',
    }
}
