namespace Torrovio.Core
{
    /// <summary>
    /// Represents possible server/http status code.
    /// </summary>
    public enum ServerStatusCode
    {
        /// <summary>
        /// The initial state that has not yet been set.
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Request was successfully received, understood, and accepted.
        /// </summary>
        Ok = 200,
        /// <summary>
        /// There is a client side issue.
        /// </summary>
        BadRequest = 400,
        /// <summary>
        /// A user name and password must be provided to valid the request.
        /// </summary>
        Unauthorized = 401,
        /// <summary>
        /// User does not have permission to perform the operation.
        /// </summary>
        Forbidden = 403,
        /// <summary>
        /// Request has NOT been fulfilled because it was not found. Typically used when a resource cannot be found or perhaps has had its versions deleted.
        /// </summary>
        NotFound = 404,
        /// <summary>
        /// An unexpected server-side issue.
        /// </summary>
        InternalServerError = 500,
        /// <summary>
        /// Scalability issue. Server is running out of resource.
        /// </summary>
        ServiceUnavailable = 503
    };
}
