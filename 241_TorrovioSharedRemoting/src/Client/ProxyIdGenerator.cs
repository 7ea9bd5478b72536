/*
 * Produces client-side proxy ids as decimal strings from a thread-safe counter. The first call
 * returns "1", the next "2", and so on.
 */
using System.Threading;

namespace Torrovio.Shared.Remoting.Client
{
    /*
     *  Dictionary index
     *  
     *  Must not generate any values using this class on the server side
     *  to prevent potential overlap between client and server proxy Ids.
     *  
     */

    public class ProxyIdGenerator : IProxyIdGenerator
    {
        private long mCurrentId;

        public string GetNextId()
        {
            return Interlocked.Increment(ref mCurrentId).ToString();
        }
    }
}
