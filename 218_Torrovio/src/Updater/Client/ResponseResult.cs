namespace Torrovio.Updater.Client
{
    /// <summary>
    /// The answer to one request of a batch: the data (null on failure) and the response header asked for.
    /// </summary>
    public class ResponseResult<T> where T : class
    {
        public T Data { get; set; }

        public string HeaderValue { get; set; }
    }
}
